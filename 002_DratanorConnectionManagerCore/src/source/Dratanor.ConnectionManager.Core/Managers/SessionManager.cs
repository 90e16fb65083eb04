using Dratanor.ConnectionManager.Common.Messages;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Models.Security;
using Dratanor.ConnectionManager.Core.Exceptions;
using Dratanor.ConnectionManager.Core.Messages;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;
using Dratanor.ConnectionManager.Core.ViewModels.Sessions;
using Dratanor.ConnectionManager.SecretServer;
using Dratanor.ConnectionManager.SecretServer.Constants;
using Dratanor.ConnectionManager.SecretServer.Exceptions;
using Dratanor.ConnectionManager.SecretServer.Messages;
using Microsoft.Extensions.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Dratanor.ConnectionManager.Core.Managers;

public partial class SessionManager : ISessionManager
{
#if CORE_OTHER_VERSION // nothing calls it; hybrid sessions (a local secret with Secret Server credentials) of another version: GetLocalSecretRepository and StartSession exist nowhere
    public async Task<ISecretSession> StartSessionForSecret(Secret secretRepositoryEntity, int? proxySiteId,
        string sessionId)
    {
        var secret = await GetLocalSecretRepository(secretRepositoryEntity.SecretRepositoryId).GetSecret(secretRepositoryEntity.Id);

        var localSecret = secret as LocalSecret;
        localSecret.ProxySiteId = proxySiteId;

        var credentials = secretRepositoryEntity.Credentials as SecretServerCredentials;
        
        if (string.IsNullOrEmpty(credentials.SecretRepositoryId))
        {
            throw new SecretServerEntityNotFoundException();
        }
        
        var requestSecret = new SecretServerSecret
        {
            SecretRepositoryId = credentials.SecretRepositoryId,
            Name = credentials.SecretName,
            Id = credentials.SecretId,
            BulkOpenContext = secretRepositoryEntity.BulkOpenContext,
        };

        var bulkOpenContinue = false;
        
        if (secretRepositoryEntity.IsBulkOpen)
        {
            var accessSecretData = await _secretServerSecretManager.AccessSecret(requestSecret).ConfigureAwait(false);

            if (accessSecretData.AccessSecretError != AccessSecretError.None)
            { throw new SecretAccessDeniedException(); }

            bulkOpenContinue = true;
        }
        
        if (!bulkOpenContinue) 
        {
            requestSecret = await _secretServerSecretManager.AccessSecretWizard(requestSecret, false).ConfigureAwait(false);
        }

        var session = await StartSession(localSecret, requestSecret, true).ConfigureAwait(false);

        session.SessionId = sessionId;
        return session;
    }
#endif
    
    public async Task CloseActiveSession(ISessionViewModel viewModel)
    {
        await _navigationService.Close(viewModel as MvxViewModel);

        try
        {
            await viewModel.CloseSession();

            if (viewModel is ISecretSessionViewModel secretSessionViewModel) 
            {
                await StopSecretSession(secretSessionViewModel.SecretSession);
            }
        }
        catch (Exception exception)
        {
            _logger.LogError("Error closing session.",  exception);
        }

        _messenger.Publish(new SessionManagerSessionClosedMessage(this, viewModel.SessionId, viewModel.Group?.Id));
    }

    private async void RepositoryRemovedMessageHandler(RepositoryDeletedMessage message)
    {
        await CloseSessions(message.RepositoryId).ConfigureAwait(false);
    }
    
    private async void RepositoryLockedMessageHandler(RepositoryLockedMessage message)
    {
        await CloseSessions(message.RepositoryId).ConfigureAwait(false);
    }

    public async Task<TResult> SessionToUserInterraction<TViewModel, TParameter, TResult>(string sessionId, TParameter parameter)
        where TViewModel : IMvxViewModelResult<TResult>
        where TResult : class
    {
        try
        {
            await _sessionLock.WaitAsync().ConfigureAwait(false);

            if (_sessions.TryGetValue(sessionId, out var viewModel))
            {
                await _navigationService.Navigate(new ActiveSessionViewModel { SessionId = viewModel.SessionId })
                    .ConfigureAwait(false);
            }

            return await _navigationService.Navigate<TParameter, TResult>(typeof(TViewModel), parameter)
                .ConfigureAwait(false);
        }
        finally
        {
            _sessionLock.Release();
        }
    }
}
