using System;



using System.Net.Http;


using System.Threading.Tasks;

using Dratanor.ConnectionManager.Common.Constants;

using Dratanor.ConnectionManager.Common.Messages;

using Dratanor.ConnectionManager.Common.Models;

using Dratanor.ConnectionManager.Common.Serializers;

using Dratanor.ConnectionManager.Core.Dialogs.Interactions;

using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;

using Dratanor.ConnectionManager.Core.ExtensionMethods;

using Dratanor.ConnectionManager.Core.Models;
using Dratanor.ConnectionManager.Core.UseCases;
using Dratanor.ConnectionManager.Core.Utils;

using Dratanor.ConnectionManager.LocalStorage;

using Dratanor.ConnectionManager.SecretServer;
using Dratanor.ConnectionManager.SecretServer.Exceptions;

using Dratanor.ConnectionManager.SecureStrings;

using Dratanor.ConnectionManager.SecureStrings.Messages;
using Dratanor.ConnectionManager.SecureStrings.WPM;

using Microsoft.Extensions.Logging;

using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;

using Newtonsoft.Json;

namespace Dratanor.ConnectionManager.Core.Managers
{
    internal partial class ConfigurationManager : IConfigurationManager
    {
        private async Task EnableEncryptedModeAsync(bool isNewStorage, bool createStorageParameter)
        {
            bool confirmed = isNewStorage;
            if (!confirmed)
            {
                BoolDialogResponse enableResponse = await _navigationService.Navigate<EnableEncryptedModeDialogViewModel, DummyRequest, BoolDialogResponse>(new DummyRequest()).ConfigureAwait(false);
                confirmed = enableResponse?.Response == true;
            }
            if (!confirmed)
            {
                return;
            }

            BoolDialogResponse storageResponse =
                await _navigationService.Navigate<CreateStorageDialogViewModel, bool, BoolDialogResponse>(
                    createStorageParameter).ConfigureAwait(false);
            if (storageResponse?.Response != true)
            {
                return;
            }

            _appSettings.ApplicationMode = ApplicationMode.Encrypted;
            await _navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(new NotificationRequest(
                isNewStorage ? Resources.EncryptedModeStorageCreated : Resources.EncryptedModeEnabled,
                null,
                string.Empty,
                null,
                string.Empty)).ConfigureAwait(false);
        }

#if CORE_OTHER_VERSION // nothing calls it; CreateEncryptionTokenAsync and MigrateEncryptedContentAsync (an encryption token apart from the storage password) exist nowhere
        private async Task<bool> ChangeEncryptionTokenAsync(string filePath, bool migrateContent)
        {
            NotificationResponse answer = await _navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(new NotificationRequest(
                Resources.NewEncryptionToken,
                null,
                Resources.YouCanSetANewEncryptionToken,
                null,
                Resources.IfYouDoNotWantToChangeTheEncryptionTokenSelectNo,
                string.Empty)).ConfigureAwait(false);

            if (!(bool)answer)
            {
                return false;
            }

            bool tokenCreated = await CreateEncryptionTokenAsync(filePath).ConfigureAwait(false);

            if (!tokenCreated)
            {
                return false;
            }

            if (migrateContent)
            {
                await MigrateEncryptedContentAsync(filePath).ConfigureAwait(false);
            }

            return true;
        }
#endif

        private async Task<bool> CreateSecretServerConnectionAsync()
        {
            SecretServerConnectDialogResponse connectResponse;
            bool connectionCreated = false;

            try
            {
                CreateSecretServerRequest createRequest = new();
                connectResponse = await _navigationService.Navigate<CreateSecretServerDialogViewModel, CreateSecretServerRequest, SecretServerConnectDialogResponse>(createRequest);

                if (connectResponse?.Result == true)
                {
                    ((SecretRepository)connectResponse.Repository).IsLocked = false;
                    SecretServerRepository repository = await _connectAssistance.
                        UpdateSecretServerConnectionAndApplySettings(
                        connectResponse.Repository);

                    await _connectionManager.PublishConnection(repository,
                        connectResponse.Connection);
                    using (await AppWaitState.CreateWaitState(_appWaitStateManager))
                    {
                        RepositoryCreatedMessage createdMessage = new((object)this, repository.Id);
                        _messageNotifications.Publish(createdMessage);
                    }

                    connectionCreated = true;
                }
            }
            catch (ConnectionCanceledByUserException)
            {
                /* Ignore */
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, Resources.ErrorCreatingSecretServerDatabase);
                await _errorProcessingManager.ShowErrorMessageToUser(exception.Message);
            }

            return connectionCreated;
        }
    }
}
