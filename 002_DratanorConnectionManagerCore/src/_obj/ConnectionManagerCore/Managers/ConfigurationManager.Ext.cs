using System;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Extensions;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Interfaces.Repository;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Messages;
using Dratanor.ConnectionManager.LocalStorage;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.SecretServer;
using Dratanor.ConnectionManager.SecretServer.Messages;
using Dratanor.ConnectionManager.SecureStrings;
using FluentValidation;
using Microsoft.Extensions.Logging;
using MvvmCross.Plugin.Messenger;
namespace Dratanor.ConnectionManager.Core.Managers
{
    ///<inheritdoc cref="IConfigurationManager"/>
    internal partial class ConfigurationManager : IConfigurationManager
    {
        private string[] ConfigurationFiles => new[]
        {
            _appSettings.LocalStorageFileName,
            _appSettings.AppSettingsFileName,
            _appSettings.ApprovedSsUrlStorageFileName,
            _appSettings.PublicKeyFingerprintStorageFileName,
            _appSettings.TlsValidationBypassStorageFileName
        };

#if CORE_OTHER_VERSION // platform/tenant launch options of another version of the product (IOneTimeLaunchOptionsManager has none of TenantId, PlatformUrl, Credentials …; SecretServerRepository no PlatformId, IsLegacy …): ActivateExternalLauncherConfiguration is built in Core/Managers/ConfigurationManager.Flow.cs from GetRepositoryToCreate and SaveNewSecretServerRepository
        private async Task<(bool IsClaimsAdminLegacy, bool HasPassedCustomScript)> GetExternalLauncherConfigurationRetry(string credentials)
        {
            if (!credentials.TryDeserializeJson<UsernamePasswordCredentials>(out var usernameAndPasswordCredentials))
            {
                (bool IsClaimsAdminLegacy, bool HasPassedCustomScript) result = (false, false);
                return result;
            }

            var emailPattern = @"^[-0-9a-zA-Z.+_]+@[-0-9a-zA-Z.+_]+\.[a-zA-Z]{2,}$";
            var isValidEmail = System.Text.RegularExpressions.Regex.IsMatch(usernameAndPasswordCredentials?.Username, emailPattern);

            if (!isValidEmail)
            {
                (bool IsClaimsAdminLegacy, bool HasPassedCustomScript) result = (false, false);
                return result;
            }

            _appSettings.IsPlatformUrlValid = true;
            return (false, false);
        }
#endif

        private void SaveNewSecretServerRepository(Common.Models.SecretServerRepository repository)
        {
            try
            {
                if (string.IsNullOrEmpty(repository.Name))
                {
                    repository.Name = "Default repository";
                }

                repository.IsLocked = true;
                repository.ConnectionManagerSettings = new ConnectionManagerSettings
                {
                    AllowSavingSecretServerCredentials = true,
                    AllowLocalConnections = true
                };

                var validationResult = _validation.Validate(repository);
                if (!validationResult.IsValid)
                {
                    _logger.LogError("Validation of the new repository failed: {ErrorMessage}", validationResult.Errors.FirstOrDefault()?.ErrorMessage);
                }

                var existingRepository = _repositoryProvider.GetRepositories()
                    .Where(r => r.Name == repository.Name)
                    .FirstOrDefault();

                if (existingRepository != null)
                {
                    repository.Id = existingRepository.Id;
                    _repositoryProvider.UpdateRepository(repository);
                }
                else
                {
                    _repositoryProvider.CreateRepository(repository);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("Failed to save the new repository: {Exception}", ex);
            }
            finally
            {
                _oneTimeLaunch.DeleteNewRepositoryFile();
            }
        }

#if CORE_OTHER_VERSION // platform/tenant launch options of another version of the product (IOneTimeLaunchOptionsManager has none of TenantId, PlatformUrl, Credentials …; SecretServerRepository no PlatformId, IsLegacy …): ActivateExternalLauncherConfiguration is built in Core/Managers/ConfigurationManager.Flow.cs from GetRepositoryToCreate and SaveNewSecretServerRepository
        /// <inheritdoc />
        public async Task ActivateExternalLauncherConfiguration()
        {
            _logger.LogDebug("SetSecretServerConnectionConfiguration called.");

            try
            {
                var connectionManagerSettings = new ConnectionManagerSettings
                {
                    AllowSavingSecretServerCredentials = true,
                    AllowLocalConnections = true,
                    IsPM = _oneTimeLaunch.IsLocalConnection
                };

                var key = LocalStorageBase.GetEncryptionKey();
                var credentials = _oneTimeLaunch.Credentials;

                var s = new SecretServerRepository
                {
                    PlatformId = _oneTimeLaunch.TenantId.Trim(),
                    Url = _oneTimeLaunch.Url.Trim().EnsureNoBackSlashAtTheEndIfHasOne(),
                    PlatformUrl = _oneTimeLaunch.PlatformUrl.Trim().EnsureNoBackSlashAtTheEndIfHasOne(),
                    PlatformIdPUbDaSS = _oneTimeLaunch.PlatformIdPUbDaSS.Trim().EnsureNoBackSlashAtTheEndIfHasOne(),
                    EncryptedCredentials = Convert.ToBase64String(SecureString.Encrypt(credentials, key)),
                    ClientCertificatesRequestState = _oneTimeLaunch.ClientCertificatesRequestState,
                    ConnectionManagerSettings = connectionManagerSettings,
                    IsLegacy = _oneTimeLaunch.IsLegacy
                };

                if (string.IsNullOrWhiteSpace(s.PlatformId))
                {
                    s.IsLegacy = true;
                    s.Url = s.Url.EnsureEndsWithApi();
                }
                else
                {
                    s.IsLegacy = false;
                }

                s.PubDaSSDomain = await GetPubDaSSDomain(s);
                s.AuthenticationMode = await GetAuthenticationMode(s);

                bool passedCustomScript = false;
                bool clientCertificateLegacySet = credentials.StartsWith("cn=", StringComparison.OrdinalIgnoreCase)
                                              || credentials.Contains(',');

                var isPlatformUrlValid = await GetExternalLauncherConfigurationRetry(credentials);

                _appSettings.IsPlatformUrlValid = isPlatformUrlValid.IsClaimsAdminLegacy;

                if (credentials.TryDeserializeJson<UsernamePasswordCredentials>(out _))
                {
                    s.SsIsUPNAuthEnabled = false;
                    s.SetSecretServerRepository(_appSettings);
                }
                else if (clientCertificateLegacySet)
                {
                    s.SsIsUPNAuthEnabled = true;
                    s.SetSecretServerRepository(_appSettings);
                }
                else
                {
                    s.PlatformId = credentials;
                    s.IsLegacy = false;

                    s.SetSecretServerRepository(_appSettings);
                }

                SecretServerRepository? secretRepository = null;

                if ((secretRepository == null || secretRepository.PlatformId == null) && !string.IsNullOrWhiteSpace(s.Url))
                {
                    var remoteRepositories = _repositoryProvider.GetRepositories().ToList();

                    var remoteRepository = remoteRepositories
                        .OfType<SecretServerRepository>()
                        .FirstOrDefault(repo => repo.PlatformId == s.PlatformId);

                    if (remoteRepository != null)
                    {
                        s.Id = remoteRepository.Id;
                        secretRepository = _repositoryProvider.UpdateRepository(s) as SecretServerRepository;
                    }
                    else
                    {
                        bool urlMismatch = remoteRepositories
                            .OfType<SecretServerRepository>()
                            .Any(r => string.Equals(r.Url, s.Url, StringComparison.OrdinalIgnoreCase));

                        if (urlMismatch && s.ClientCertificatesRequestState == ClientCertificatesRequestState.NotRequested)
                        {
                            s.ClientCertificatesRequestState = ClientCertificatesRequestState.SecretServerRepository;
                        }

                        if (!passedCustomScript)
                        {
                            secretRepository = _repositoryProvider.CreateRepository(s) as SecretServerRepository;
                        }
                    }
                }

                var remainingRepositories = _repositoryProvider.GetRepositories().ToList();
                if (!remainingRepositories.Any())
                {
                    if (_appSettings.IsPlatformUrlValid)
                    {
                        if (secretRepository?.PlatformId != null)
                        {
                            _appSettings.IsEnterpriseMode = true;
                        }
                        else
                        {
                            _appSettings.IsEnterpriseMode = false;
                        }
                    }
                    else
                    {
                        var hostUri = new Uri(s.Url.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? s.Url : "https://" + s.Url);
                        _appSettings.IsEnterpriseMode = hostUri.Host.EndsWith(".vaultcloud.example", StringComparison.OrdinalIgnoreCase)
                                                    || hostUri.Host.EndsWith(".eu.vaultcloud.example", StringComparison.OrdinalIgnoreCase);
                    }
                }
            }
            catch(Exception ex)
            {
                _logger.LogError(ex, $"Failed to retrieve secrets from Vault from {_appSettings.AppSettingsFileName}");
                return;
            }
        }

        private async Task ApplyExternalSettings(bool setRepoAsDefault, bool pmLatestModel = false)
        {
            var repo = _repositoryProvider.GetRepositories()
                .OfType<SecretServerRepository>()
                .FirstOrDefault();

            if (repo == null)
            {
                return;
            }

            repo.IsAutoAuthenticationEnabled = true;

            var settings = repo.ConnectionManagerSettings;
            settings.AutoReAuthenticationLimit = _oneTimeLaunch.AutoReAuthenticationLimit ?? 0;
            settings.LoggingLevel = _oneTimeLaunch.LoggingLevel;
            settings.AllowSavingSecretServerCredentials = _oneTimeLaunch.AllowSavingSecretServerCredentials ?? true;
            settings.AllowLocalConnections = _oneTimeLaunch.AllowLocalConnections ?? true;
            settings.AllowAccessToPreferencesSection = _oneTimeLaunch.AllowAccessToPreferencesSection ?? true;
            settings.AllowChangingHomePathAndNames = _oneTimeLaunch.AllowChangingHomePathAndNames ?? true;
            settings.AllowAccessToSessionsSettings = _oneTimeLaunch.AllowAccessToSessionsSettings ?? true;
            settings.AllowDeletingConnections = _oneTimeLaunch.AllowDeletingConnections ?? true;
            settings.AllowEditingConnectionHost = _oneTimeLaunch.AllowEditingConnectionHost ?? true;
            settings.AllowEditingPortsForConnections = _oneTimeLaunch.AllowEditingPortsForConnections ?? true;
            settings.DefaultFileTransferFolderPath = _oneTimeLaunch.DefaultFileTransferFolderPath;
            settings.IsProvidingEssentialCookiesAllowed = _oneTimeLaunch.IsProvidingEssentialCookiesAllowed ?? true;

            settings.FileTransferSettings.UploadFileSendHeartbeat = _oneTimeLaunch.UploadFileSendHeartbeat;
            settings.FileTransferSettings.UploadFileSendHeartbeatIntervalMs = _oneTimeLaunch.UploadFileSendHeartbeatIntervalMs;
            settings.FileTransferSettings.UploadFileMaxChunkSizeKb = _oneTimeLaunch.UploadFileMaxChunkSizeKb;
            settings.FileTransferSettings.UploadFileMaxChunkSizeBytes = _oneTimeLaunch.UploadFileMaxChunkSizeBytes;
            settings.FileTransferSettings.DownloadFileSendHeartbeat = _oneTimeLaunch.DownloadFileSendHeartbeat;
            settings.FileTransferSettings.DownloadFileSendHeartbeatIntervalMs = _oneTimeLaunch.DownloadFileSendHeartbeatIntervalMs;
            settings.FileTransferSettings.DownloadFileMaxChunkSizeKb = _oneTimeLaunch.DownloadFileMaxChunkSizeKb;
            settings.FileTransferSettings.DownloadFileMaxChunkSizeBytes = _oneTimeLaunch.DownloadFileMaxChunkSizeBytes;

            settings.IsInternetDownloadAllowed = _oneTimeLaunch.AgentTemplatesSsUrl != null || repo.IsLegacy;

            settings.AgentTemplatesSsUrl = _oneTimeLaunch.AgentTemplatesSsUrl ?? (repo.IsLegacy ? repo.Url : repo.PubDaSSDomain);
            settings.SetAgentTemplatesSsUrlToSystemConfigFile = _oneTimeLaunch.SetAgentTemplatesSsUrlToSystemConfigFile;
        }
#endif

        /// <inheritdoc />
        public async Task DeleteSecretServer(string id)
        {
            _logger.LogDebug("DeleteSecretServer called for id {id}.", id);
            // Try to find the repository locally first
            var repository = _repositoryProvider.GetRepository(id) as Common.Models.SecretServerRepository;

            //repository doesn't exists or has already been unlocked
            if (repository is not { Type: SecretRepositoryType.SecretServer }) // the configuration dialog removes connected servers too
            {
                return;
            }

            _logger.LogDebug($"Sending message `RepositoryDeletionStartedMessage` for repository {repository.Name} with id {repository.Id}.");

            //before doing anything else mark the repo as deleting
            _messageNotifications.Publish(new RepositoryDeletionStartedMessage(this, id));

            var validationResult = _validation.Validate(repository);
            if (!validationResult.IsValid)
            {
                // as SaveNewSecretServerRepository: logged only (a server whose credentials are not stored fails the dialog's rules)
                _logger.LogError(validationResult.Errors.FirstOrDefault()?.ErrorMessage);
            }

            try
            {
                _repositoryProvider.DeleteRepository(repository);

                _logger.LogDebug(
                    $"Sending message `RepositoryDeletedMessage` for repository {repository.Name} with id {repository.Id}.");
                _messageNotifications.Publish(new Common.Messages.RepositoryDeletedMessage(this, id));
            }
            catch (Exception e)
            {
                _logger.LogError(exception: e, "Failed to delete Secret Server.");
            }
        }

        private async Task UnlockSecretServer(string id)
        {
            var repository = _repositoryProvider.GetRepository(id) as Common.Models.SecretServerRepository;

            if (!string.IsNullOrWhiteSpace(repository.PlatformUrl))
            {
                repository.Url = repository.PlatformUrl;
                repository.PlatformUrl = string.Empty;
            }

            repository.IsUnlocking = true;

            _repositoryProvider.UpdateRepository(repository);

            var message = new RepositoryUnlockingStartedMessage(this, id);

            _messageNotifications.Publish(message, false);

            var connection = await _connectionManager.GetSharedConnection(repository);
        }

        private void UpdateIsSavingCredentialsForLocalSecretsAllowed()
        {
            var localValue = _repositoryProvider
                .GetRepositories(SecretRepositoryType.SecretServer)
                .OfType<Common.Models.SecretServerRepository>();

            _appSettings.IsSavingCredentialsForLocalSecretsAllowed = localValue.All(repo => repo.ConnectionManagerSettings.AllowLocalConnections);
        }

#if CORE_OTHER_VERSION // nothing calls it; ToggleCustomSecretRepositoriesUserAuthenticationByDefault exists nowhere
        private void OnRepositoriesLoaded(Task task)
        {
            if (!_repositoryProvider.GetRepositories(SecretRepositoryType.SecretServer).Any())
            {
                var toggled = ToggleCustomSecretRepositoriesUserAuthenticationByDefault();
            }
        }
#endif
    }
}
