using System.IO;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Dratanor.ConnectionManager.Core.Messages;
using MvvmCross.Navigation;

namespace Dratanor.ConnectionManager.Core.Managers
{
    /// <summary>
    /// ConfigurationManager's members as IConfigurationManager names them, joined to the parts that do the work in this
    /// product (the fullest part's bodies are written against another version): start and unlock open the local storage
    /// (LoadConfigurationAsync), the menu commands run the parts' dialogs flows.
    /// </summary>
    internal partial class ConfigurationManager
    {
        private int _isInitialized;

        public Task ProcessGlobalSettings() => ConfirmUserSettings();

        public Task ProcessConfiguration() => ConfigureLockedModeAsync();

        public Task UnlockRepository(string id) => UnlockRepositoryAsync(id);

        public Task UnlockConfiguration() => LoadConfigurationAsync(false);

        /// <summary>
        /// Encrypts the storage in use: CreateStorageDialogViewModel switches the loaded storage to encrypted (instead of
        /// creating a new one) in ApplicationMode.TransformToOld; the mode goes back if the user cancels.
        /// </summary>
        public async Task EnableEncryptedMode()
        {
            var mode = _appSettings.ApplicationMode;
            _appSettings.ApplicationMode = ApplicationMode.TransformToOld;
            await EnableEncryptedModeAsync(false, false);
            if (_appSettings.ApplicationMode == ApplicationMode.TransformToOld)
            {
                _appSettings.ApplicationMode = mode;
            }
        }

        public Task DisableEncryptedMode() => UnlockConfiguration(true);

        public Task SelectUserDataLocation() => SelectWorkingMode();

        public async Task ActivateExternalLauncherConfiguration()
        {
            var repository = _oneTimeLaunch.GetRepositoryToCreate();
            if (repository != null)
            {
                SaveNewSecretServerRepository(repository);
            }
        }

        /// <summary>
        /// First start (no local storage yet) and the menu: application mode, data folder and storage kind; an encrypted
        /// storage is created with its password, an unencrypted one at once.
        /// </summary>
        public async Task SelectApplicationMode()
        {
            var response = await _navigationService.Navigate<SelectApplicationModeDialogViewModel, bool, SelectApplicationModeResponse>(true);
            if (response?.Result != true)
            {
                return;
            }

            _appSettings.AppDataFolder = response.DataFolder;
            _appSettings.StorageMode = response.StorageMode;
            if (response.StorageMode == DataFormatType.UnencryptedJson)
            {
                await _localStorageFacade.CreateUnencrypted(response.DataFolder);
                _appSettings.ApplicationMode = ApplicationMode.Insecure;
            }
            else
            {
                await CreateLocalStorage(true, false);
            }

            if (response.ApplicationMode == ApplicationMode.SecretServer)
            {
                await CreateSecretServerConnectionAsync();
            }
        }

        private Task CreateLocalStorage(bool isStartup, bool migrate) => EnableEncryptedModeAsync(true, isStartup);

        private Task MigrateLocalStorage(bool isStartup) => _localStorageFacade.LoadUserSettings(_appSettings.AppDataFolder, true);

        private async void OnConnectionDeleteConfirmedCallback(ConnectionDeletionConfirmedByUserMessage message)
        {
            await DeleteSecretServer(message.RepositoryId);
        }

        private Task ShowChangeDataLocationConfirmation(string dataFolder) =>
            _navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(
                new NotificationRequest("data_location_unchanged_message", dataFolder, null, null, "ok_button"));

        private async Task UpdateConfigurationFileAndInitConfiguration(string dataFolder)
        {
            foreach (var file in ConfigurationFiles)
            {
                var source = Path.Combine(_appSettings.AppDataFolder, file);
                if (File.Exists(source))
                {
                    File.Copy(source, Path.Combine(dataFolder, file), true);
                }
            }

            await CreateNewConfigurationFileAndInitConfiguration(dataFolder);
        }

        private async Task CreateNewConfigurationFileAndInitConfiguration(string dataFolder)
        {
            await _localStorageFacade.CloseDataFile();
            _appSettings.AppDataFolder = dataFolder;
            _localStorageFacade.ChangeDataFolder(dataFolder);
            await LoadConfigurationAsync(false);
        }

        /// <summary>NotifyDialogViewModel text keys of the parts.</summary>
        private static class Resources
        {
            internal const string EncryptedModeStorageCreated = "encrypted_storage_created_message";
            internal const string EncryptedModeEnabled = "encrypted_mode_enabled_message";
            internal const string ErrorCreatingSecretServerDatabase = "Creating the Secret Server connection failed";
        }

        private static class Label
        {
            internal const string Message_Connection_BeforeAccessExpire_Title = "access_token_will_expire_title";
            internal const string Message_Connection_BeforeAccessExpire_Body = "access_token_will_expire_message";
            internal const string Message_Repository_Disconnect_Title = "repository_disconnected_title";
            internal const string Message_Repository_Disconnect_Body = "repository_disconnected_message";
            internal const string Message_Repository_Disconnect_Failed_Title = "Handling the repository disconnection failed";
            internal const string Button_Ok = "ok_button";
        }

        private static class Strings
        {
            internal static string Get(int offset) => offset == 11151 ? "Unable to unlock the repository: " : null;
        }

        private static class AppConstants
        {
            internal static class Texts
            {
                internal const string APPLICATION_WILL_BE_RESTARTED = "application_will_be_restarted_message";
                internal const string CONTINUE_MESSAGE = "continue_message";
                internal const string CLOSE_BUTTON = "close_button";
                internal const string CONTINUE_BUTTON = "continue_button";
                internal const string CANCEL_BUTTON = "cancel_button";
                internal const string APPLICATION_HAS_BEEN_RESTARTED = "application_has_been_restarted_message";
                internal const string OK_MESSAGE = "ok_message";
                internal const string OK_BUTTON = "ok_button";
            }
        }
    }
}

namespace Dratanor.ConnectionManager.Core.Messages
{
    /// <summary>Published when the deletion of a Secret Server connection starts.</summary>
    public class RepositoryDeletionStartedMessage : MvvmCross.Plugin.Messenger.MvxMessage
    {
        public RepositoryDeletionStartedMessage(object sender, string repositoryId) : base(sender)
        {
            RepositoryId = repositoryId;
        }

        public string RepositoryId { get; private set; }
    }
}
