using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Extensions.EnumExtensions;
using Dratanor.ConnectionManager.Common.Models;
// using Dratanor.ConnectionManager.Common.SecureStrings; (no part holds it; a namespace of this name would hide another one the file names)
using Dratanor.ConnectionManager.Common.Security;
// using Dratanor.ConnectionManager.Constants; (no part holds it; a namespace of this name would hide another one or a type the file names)
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Dratanor.ConnectionManager.Core.Extenstions;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.Core.Mappers;
using Dratanor.ConnectionManager.Core.Messages;
using Dratanor.ConnectionManager.Core.QuickSearchHandlers;
using Dratanor.ConnectionManager.Core.Repositories;
using Dratanor.ConnectionManager.Core.Sections;
using Dratanor.ConnectionManager.Core.Session;
using Dratanor.ConnectionManager.Core.Utils;
using Dratanor.ConnectionManager.ExternalStorage;
using Dratanor.ConnectionManager.LocalStorage;
using Dratanor.ConnectionManager.LocalStorage.Entities;
using Dratanor.ConnectionManager.LocalStorage.Messages;
using Dratanor.ConnectionManager.SecretServer;
// using Dratanor.ConnectionManager.SecretServer.Api.v1.SecretServer; (no part holds it; a namespace of this name would hide another one or a type the file names)
using Dratanor.ConnectionManager.SecretServer.Exceptions;
using Dratanor.ConnectionManager.SecretServer.Messages;
using Dratanor.ConnectionManager.Validators;
using Dratanor.ConnectionManager.TransportProtocols;
using DryIoc;
using FluentValidation.Results;
using Microsoft.Extensions.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using Rebex.Net;
using System;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
// using SSConstants = Dratanor.ConnectionManager.Constants.Constants; (names a type no part holds; unused here)
// using Error = Dratanor.ConnectionManager.SecretServer.Constants.SecretServerConstants.Error; (names a type no part holds; unused here)
// using Label = Dratanor.ConnectionManager.Resources.Label; (names a type no part holds; the texts are ConfigurationManager.Label)
// using Constants = Dratanor.ConnectionManager.Common.Constants.Constants; (names a type no part holds; unused here)
using Dratanor.ConnectionManager.WebPasswords.Common.Enums;
using Dratanor.ConnectionManager.WebPasswords.Common.WebRequestManagers;
// using Version = Dratanor.ConnectionManager.Common.Models.Version; (names a type no part holds; unused here)

namespace Dratanor.ConnectionManager.Core.Managers
{
    internal partial class ConfigurationManager : IConfigurationManager
    {
        #region Events handlers

        /// <summary>
        /// Handles the access token will expire message.
        /// </summary>
        /// <param name="message">The message.</param>
        private async void OnAccessTokenWillExpireMessage(SecretServerAccessTokenWillExpireMessage message)
        {
            NotificationRequest notificationRequest = new NotificationRequest(Label.Message_Connection_BeforeAccessExpire_Title, message.RepositoryName, Label.Message_Connection_BeforeAccessExpire_Body, null, Label.Button_Ok, null, null, NotifyDialogIcon.Warning);
            notificationRequest.AnotherArgument = message.Time.ToString();
            await _navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(notificationRequest);
        }

        /// <summary>
        /// Handles the message that repository lost connection.
        /// </summary>
        /// <param name="message">The message.</param>
        private async void OnRepositoryDisconnectedMessage(RepositoryDisconnectedMessage message)
        {
            try
            {
                SecretRepository currentDatabase = _repositoryProvider.GetRepository(message.RepositoryId);

                currentDatabase.IsLocked = true;
                SecretRepository database = _repositoryProvider.UpdateRepository(currentDatabase);

                using (var resource = await AppWaitState.CreateWaitState(_appWaitStateManager))
                {
                    _messageNotifications.Publish(new RepositoryLockedMessage(this, message.RepositoryId));
                }

                if (!string.IsNullOrWhiteSpace(message.DisconnectReason))
                {
                    NotificationRequest notificationRequest = new NotificationRequest(Label.Message_Repository_Disconnect_Title, currentDatabase.Name, Label.Message_Repository_Disconnect_Body, null, Label.Button_Ok);
                    await _navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(notificationRequest);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, Label.Message_Repository_Disconnect_Failed_Title);
                await _errorProcessingManager.ShowErrorMessageToUser(ex.Message);
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Configures the secret server services.
        /// </summary>
#if CORE_OTHER_VERSION // nothing calls it; ConfigureWebProxySettingsAsync exists nowhere
        private async Task ConfigureSecretServerServicesAsync()
        {
            using (var resource = await AppWaitState.CreateWaitState(_applicationViewModel).ConfigureAwait(false))
            {
                await ConfigureWebProxySettingsAsync(true, false);
            }
        }
#endif
        #endregion
    }
}
