using System.Diagnostics;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Models.LocalSettings;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Dratanor.ConnectionManager.Core.Translations;
using Dratanor.ConnectionManager.Core.Utils;
using Dratanor.ConnectionManager.LocalStorage.Repositories;
using Dratanor.ConnectionManager.SecretServer.Messages;
// using Dratanor.ConnectionManager.WebPasswords.Common.Constants; (no part holds it; a namespace of this name would hide another one or a type the file names)
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
// using WebPasswords.Common.Messages; (no part holds this namespace/type)

namespace Dratanor.ConnectionManager.Core.Managers
{
    internal partial class ConfigurationManager : IConfigurationManager
    {
#if CORE_OTHER_VERSION // nothing calls it; written against another version (password safes, _configurationStatesManager, ApplicationMode.Primary, Strings)
        public async Task InitAllSecretServersEncryption()
        {
            ConfigureEventHandlers();
            
            //Load all the configured Secret Servers and add to memory
            foreach (var secretServer in _webPasswordRepositoryManager.GetRepositories(SecretRepositoryType.SecretServer).OfType<SecretServerRepository>().ToArray())
            {
                _configurationStatesManager.Add(secretServer);
            }

            await _localSettingsManager.SwitchToUnencrypted().ConfigureAwait(false);
            _appContext.ApplicationMode = ApplicationMode.Primary;

            await _navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(new NotificationRequest(Strings.Notifications_AllPasswordSafesLoadedSuccessfully_Body, Strings.Notifications_AllPasswordSafesLoadedSuccessfully_Title));
        }
#endif

        public async Task ConfigureLockedModeAsync()
        {
            if (_appSettings.IsAppInLockedMode)
            {
                await UnlockConfiguration();
                if (!IsConfigurationUnlocked) return;
            }

            //Create a first time Secret Server if needed
            if (!_repositoryProvider.GetRepositories(SecretRepositoryType.SecretServer).Any())
            {
                if (!await CreateSecretServerConnectionAsync())
                {
                    return;
                }
            }

            while (true)
            {
                var result = await _navigationService.Navigate<ConfigurationSecretServersDialogViewModel, DummyRequest, ConfigurationSecretServerResponse>(new DummyRequest());
                if (result?.OpenCreateSecretServerDialog == true)
                {
                    await CreateSecretServerConnectionAsync();
                }
                else if (result?.OpenEditSecretServerDialog == true)
                {
                    await UpdateSecretServerConnection(result.RepositoryId);
                }
                else
                {
                    break;
                }
            }
        }

        public async Task ConfirmUserSettings()
        {
            if (!_localStorageFacade.AreSettingsLoaded && _appSettings.IsAppInLockedMode)
            {
                await UnlockConfiguration();
                if (!IsConfigurationUnlocked) return;
            }

            UserSettings userSettings = null!;

            using (await AppWaitState.CreateWaitState(_appWaitStateManager))
            {
                userSettings = _userSettingsProvider.UserSettings;
            }

            var request = new GlobalUserSettingsDialogRequest()
            {
                UserSettings = userSettings
            };
            var result = await _navigationService.Navigate<GlobalSessionsSettingsDialogViewModel, GlobalUserSettingsDialogRequest, DialogResultResponse>(request);
        }

#if CORE_OTHER_VERSION // nothing subscribes it; written against another version (SecretServerUser, DialogResultCode, LocalStorageType): the subscribed handler is ConnectionManager.Ctl/Core/ConfigurationManager.cs OnRepositoryDisconnectedMessage
        private async void ConfigureRepositoryDisconnected(RepositoryDisconnectedMessage message)
        {
            var repositoryId = message.RepositoryId;
            var (_, item) = _webPasswordRepositoryManager.FindRepositoryById(SecretRepositoryType.SecretServer, repositoryId, true);
            var localSecretServerUser = item as SecretServerUser ?? throw new UnreachableException();

            var result = await _navigationService
                .Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(new(
                    string.Format(Strings.ConfigurationSecretServer_OnSecretServerDisconnectedMessage_Body,
                        localSecretServerUser.SecretServerName,
                        localSecretServerUser.UserName),
                    string.Format(Strings.ConfigurationSecretServer_OnSecretServerDisconnectedMessage_Title, localSecretServerUser.SecretServerName)));

            using var appWaitState = await AppWaitState.CreateWaitState(_waitStateSource);
            if (result.Result != DialogResultCode.Ok) return;

            var wasDataProtectApiEncryptedFileUsed = _appContext.Configuration.LocalStorageType == LocalStorageType.DataProtectionApiAccount;
            if (wasDataProtectApiEncryptedFileUsed)
            {
                await SwitchBackToUnencryptedLocalStorage();
                return;
            }

            //else launch login process again to connect to the Secret server
            var (repository, _) = _webPasswordRepositoryManager.FindRepositoryById(SecretRepositoryType.SecretServer, repositoryId, true);
            await EditSecretServer(repository.Identifier);
        }
#endif
    }
}
