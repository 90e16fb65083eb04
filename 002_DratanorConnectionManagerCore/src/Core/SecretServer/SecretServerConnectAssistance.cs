using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Interfaces.Repository;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Core.Messages;
using Dratanor.ConnectionManager.LocalStorage;
using Dratanor.ConnectionManager.SecretServer;
using Dratanor.ConnectionManager.SecretServer.Connections;
using Dratanor.ConnectionManager.SecretServer.Exceptions;
using Dratanor.ConnectionManager.SecretServer.Extensions;
using Dratanor.ConnectionManager.SecretServer.Messages;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;

namespace Dratanor.ConnectionManager.Core.SecretServer;

public class SecretServerConnectAssistance : ISecretServerConnectAssistance
{
    private readonly IMvxNavigationService _navigationService;
    private readonly ILocalStorage _localStorage;
    private readonly IAppSettings _appSettings;
    private readonly IMvxMessenger _messenger;
    private readonly ILocalization _localization;
    private readonly ISecretRepositoriesProvider _secretRepositoriesProvider;
    private readonly SemaphoreSlim _addConnectionLock = new(1, 1);

    public SecretServerConnectAssistance(IMvxNavigationService navigationService, ILocalStorage localStorage,
        IAppSettings appSettings, IMvxMessenger messenger, ISecretRepositoriesProvider secretRepositoriesProvider,
        ILocalization localization)
    {
        _navigationService = navigationService;
        _localStorage = localStorage;
        _appSettings = appSettings;
        _messenger = messenger;
        _secretRepositoriesProvider = secretRepositoriesProvider;
        _localization = localization;
    }

    public ISecretRepositoriesProvider secretRepositoriesProvider => _secretRepositoriesProvider;

    public async Task<bool> ProcessNetworkFailure(IVaultConnection connection, SecretServerRepository repository)
    {
        ReconnectingSecretServerDialogResponse? response = null;
        var isDevMode = !string.IsNullOrEmpty(_appSettings.GetConfigValue(GeneralConfigKey.DevModeKey)) &&
            _appSettings.GetConfigValue(GeneralConfigKey.DevModeKey) == "1";

        if (!isDevMode)
        {
            try
            {
                await _addConnectionLock.WaitAsync();
                var request = new ReconnectingSecretServerDialogRequest
                {
                    Repository = repository,
                    SecretServerConnection = connection
                };
                response = await _navigationService.Navigate<ReconnectingSecretServerDialogViewModel, ReconnectingSecretServerDialogRequest,
                    ReconnectingSecretServerDialogResponse>(request);
            }
            catch
            {
            }
            finally
            {
                _addConnectionLock.Release();
            }
        }

        if (response?.Result == true)
        {
            return !response.NeedToCreateNewConnection;
        }

        _messenger.Publish(new SecretServerNetworkErrorMessage(this, repository.Id));
        throw new ConnectionCanceledByUserException(repository.Name);
    }

    public async Task<IVaultConnection> CreateConnectionWithCustomerAssistance(
        SecretServerRepository repository, IVaultConnection connection)
    {
#if CORE_OTHER_VERSION // the auth types Pwd and OfflineRclAuth exist in no version of SecretServerAuthType here
        if (repository.AuthType == SecretServerAuthType.Pwd || repository.AuthType == SecretServerAuthType.OfflineRclAuth)
        {
            repository.AuthType = SecretServerAuthType.Unknown;
        }
#endif

        SecretServerConnectDialogResponse? response;
        {
            var request = new SecretServerDialogRequest
            {
                Repository = repository,
                Connection = connection
            };
            response = await _navigationService.Navigate<ConnectSecretServerDialogViewModel, 
                SecretServerDialogRequest,SecretServerConnectDialogResponse>(request);
        }
        
        if (response == null || response.Result == false)
        {
            throw new ConnectionCanceledByUserException(repository.Name);
        }

        return response.Connection;
    }

    public async Task<SecretServerRepository> UpdateSecretServerConnectionAndApplySettings(
        SecretServerRepository repository)
    {
        if (!repository.ConnectionManagerSettings.AllowSavingSecretServerCredentials)
        {
            repository.UserName = null;
            repository.Password = null;
            repository.StoreCredentialsInLocalStorage = false;
        }

        if (!repository.ConnectionManagerSettings.AllowLocalConnections
            && _appSettings.IsSavingCredentialsForLocalSecretsAllowed)
        {
            var notify = await _navigationService.Navigate<NotifyDialogViewModel, NotificationRequest,
                NotificationResponse>(new ConfirmationRequest(_localization.DeleteLocalSecretsOnSave));

            if (!(bool)notify)
            {
                if (repository.Id == null)
                {
                    throw new ConnectionCanceledByUserException(repository.Name);
                }

                var response = await _navigationService.Navigate<NotifyDialogViewModel, NotificationRequest,
                    NotificationResponse>(new ConfirmationRequest(_localization.RequestClearLocalSecretsdialogTitle));

                if ((bool)response)
                {
                    _messenger.Publish(new ConnectionDeletionConfirmedByUserMessage(this, repository.Id));
                    throw new ConnectionDeletedionConfirmedByUserException(repository.Name);
                }
            }
            

            _localStorage.ClearAllSecretsCredentials();
            _appSettings.IsSavingCredentialsForLocalSecretsAllowed = false;
            var result = ApplyConnectionSettings(repository);
            _messenger.Publish(new ClearLocalCredentialsMessage(this));
            return result;
        }

        repository = ApplyConnectionSettings(repository);
        _appSettings.IsSavingCredentialsForLocalSecretsAllowed = secretRepositoriesProvider
            .GetRepositories(SecretRepositoryType.SecretServer)
            .OfType<SecretServerRepository>()
            .All(r => r.ConnectionManagerSettings.AllowLocalConnections);
        return repository;
    }

    private SecretServerRepository? ApplyConnectionSettings(SecretServerRepository? repositoryMode)
	        {
	            SecretServerRepository? result = null;
	            if (repositoryMode.Id == null)
	            {
	                result = _localStorage.AddRepository(repositoryMode) as SecretServerRepository;
	            }
	            else
	            {
	                result = _localStorage.UpdateRepository(repositoryMode) as SecretServerRepository;
	            }
	            _localStorage.Save();
	            return result;
	        }
}
