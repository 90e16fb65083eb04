using System;
using System.IO;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Messages;
using Dratanor.ConnectionManager.Core.Utils;
using Dratanor.ConnectionManager.SecretServer.Exceptions;
using Dratanor.ConnectionManager.SecretServer.Managers;
using Dratanor.ConnectionManager.SecretServer.Messages;
using Microsoft.Extensions.Logging;

namespace Dratanor.ConnectionManager.Core.Managers {
    internal partial class ConfigurationManager : IConfigurationManager {
        private async Task UnlockRepositoryAsync(string repositoryId) {
            bool isUnlocked = false;
            SecretRepository repository = null;
            try {
                await Task.Run(() => UnlockSecretServer(repositoryId)); isUnlocked = true;
            } catch (ConnectionCanceledByUserException) {
            } catch (ConnectionDeletedionConfirmedByUserException) {
            } catch (RequestNetworkErrorException networkException) {
                string message = Strings.Get(11151) + networkException.Message;
                _logger.LogError(networkException, message);
                await _errorProcessingManager.ShowErrorMessageToUser(message);
            } catch (Exception exception) {
                string message = Strings.Get(11151) + exception.Message;
                _logger.LogError(exception, message);
                await _errorProcessingManager.ShowErrorMessageToUser(message);
            }
            if (isUnlocked) {
                RepositoryUnlockedMessage unlockedMessage = new RepositoryUnlockedMessage(this, repositoryId);
                _messageNotifications.Publish(unlockedMessage);
            } else {
                if (repository != null) {
                    repository.IsUnlocking = false;
                    SecretRepository updatedRepository = _repositoryProvider.UpdateRepository(repository);
                }
                RepositoryUnlockingCanceledMessage canceledMessage = new RepositoryUnlockingCanceledMessage(this, repositoryId);
                _messageNotifications.Publish(canceledMessage);
            }
        }

        private async Task LoadConfigurationAsync(bool silentMode) {
            SecretServerRepository[] newRepositories = _oneTimeLaunch.CheckNewRepositoryFile();
            SecretServerRepository repositoryToCreate = _oneTimeLaunch.GetRepositoryToCreate();
            string aesKey = _appSettings.GetConfigValue(GeneralConfigKey.AESKey, false, false);
            DataFormatType dataFormat = await _localStorageFacade.Load(_appSettings.AppDataFolder).ConfigureAwait(false);
            if (dataFormat == DataFormatType.EncryptedJson) {
                await LoginToLocalStorage(false).ConfigureAwait(false);
            } else if (dataFormat == DataFormatType.UnencryptedJson) {
                if (_localStorageFacade.IsLocalStorageLoaded) {
                    _appSettings.ApplicationMode = ApplicationMode.Insecure;
                }
            } else if (dataFormat == DataFormatType.None) {
                await SelectApplicationMode().ConfigureAwait(false);
            }
            if (IsConfigurationUnlocked) {
                UpdateIsSavingCredentialsForLocalSecretsAllowed();
                if (newRepositories != null) {
                    foreach (SecretServerRepository newRepository in newRepositories) {
                        SaveNewSecretServerRepository(newRepository);
                    }
                }
                if (repositoryToCreate != null) {
                    SaveNewSecretServerRepository(repositoryToCreate);
                }
                _messageNotifications.Publish(new LocalStorageLoadedMessage(this));
            } else if (!_appSettings.IsAppInLockedMode) {
                _messageNotifications.Publish(new AppExitInSilentModeMessage(this));
            }
        }

#if CORE_OTHER_VERSION // nothing calls it; CheckLocalStorageFileAsync, PrepareLocalStorageAsync, OpenLocalStorageAsync, CreateLocalStorageAsync exist nowhere (LoadConfigurationAsync opens or creates the storage)
        private async Task InitializeLocalStorageAsync(string folderPath) {
            string filePath = Path.Combine(folderPath, _appSettings.LocalStorageFileName);
            if (File.Exists(filePath)) {
                (bool needsPreparation, bool canOpen) = await CheckLocalStorageFileAsync(filePath).ConfigureAwait(false);
                if (needsPreparation) {
                    await PrepareLocalStorageAsync(folderPath).ConfigureAwait(false);
                }
                if (!canOpen) {
                    return;
                }
                bool opened = await OpenLocalStorageAsync(folderPath, true).ConfigureAwait(false);
            } else {
                bool created = await CreateLocalStorageAsync(folderPath).ConfigureAwait(false);
                if (!created) {
                    return;
                }
                await PrepareLocalStorageAsync(folderPath).ConfigureAwait(false);
            }
        }
#endif
    }
}
