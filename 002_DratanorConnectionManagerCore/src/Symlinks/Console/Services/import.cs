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
                await Task.Run(() => _connectAssistance.UnlockRepository(repositoryId));
            } catch (ConnectionCanceledByUserException) {
            } catch (ConnectionDeletedionConfirmedByUserException) {
            } catch (RequestNetworkErrorException networkException) {
                string message = Strings.Get(11151) + networkException.Message;
                _logger.LogError(networkException, message);
                await _userMessageService.ShowErrorMessageToUser(message);
            } catch (Exception exception) {
                string message = Strings.Get(11151) + exception.Message;
                _logger.LogError(exception, message);
                await _userMessageService.ShowErrorMessageToUser(message);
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
            SecretServerRepository[] newRepositories = _newRepositoryFileService.CheckNewRepositoryFile();
            SecretServerRepository repositoryToCreate = _newRepositoryFileService.GetRepositoryToCreate();
            string aesKey = _appSettings.GetConfigValue(GeneralConfigKey.AESKey, false, false);
            DataFormatType dataFormat = await _localStorage.Load(_appSettings.AppDataFolder).ConfigureAwait(false);
            if (dataFormat == DataFormatType.Json) {
                await UnlockConfigurationAsync(silentMode, false).ConfigureAwait(false);
            } else if (dataFormat == DataFormatType.Binary) {
                if (_localStorage.IsLocalStorageLoaded) {
                    _appSettings.ApplicationMode = ApplicationMode.DEV;
                }
            } else if (await TryUnlockConfigurationAsync(silentMode).ConfigureAwait(false) && aesKey?.ToLowerInvariant() == Strings.Get(4589)) {
                await ResetEncryptionKeyAsync().ConfigureAwait(false);
            }
            if (IsConfigurationUnlocked) {
                RefreshRepositories();
                if (newRepositories != null) {
                    foreach (SecretServerRepository newRepository in newRepositories) {
                        AddNewRepository(newRepository);
                    }
                }
                if (repositoryToCreate != null) {
                    AddNewRepository(repositoryToCreate);
                }
                _messageNotifications.Publish(new LocalStorageLoadedMessage(this));
            } else if (!_appSettings.IsAppInLockedMode) {
                _messageNotifications.Publish(new AppExitInSilentModeMessage(this));
            }
        }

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
    }
}
