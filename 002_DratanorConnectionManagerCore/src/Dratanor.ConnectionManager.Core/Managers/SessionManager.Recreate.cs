using System.Runtime.ExceptionServices;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Messages;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;
using Dratanor.ConnectionManager.Core.ViewModels.Sessions;
using Microsoft.Extensions.Logging;
using MvvmCross.ViewModels;

namespace Dratanor.ConnectionManager.Core.Managers;

/// <summary>
/// Default implementation of <see cref="ISessionManager" />
/// </summary>
public partial class SessionManager : ISessionManager
{
    /// <inheritdoc />
    public async Task RecreateSession(string sessionId)
    {
        _logger.LogDebug("[Recreate] Session '{SessionId}' called.", sessionId);
        if (!_sessions.TryGetValue(sessionId, out var session))
        {
            _logger.LogDebug("[Recreate] Session '{SessionId}' not found.", sessionId);
            return;
        }

        var scope = await _appWaitStateManager.ActivateAppWaitState();
        session.IsReconnecting = true;
        Exception? closeSessionException = null;
        try
        {
            try
            {
                await _navigationService.Navigate(new ActiveSessionViewModel { SessionId = session.SessionId });
                await session.CloseSession();
                _logger.LogDebug("[Recreate] Session '{SessionId}' closed.", sessionId);

                if (session is ISecretSessionViewModel secretSessionViewModel)
                {
                    await StopSecretSession(secretSessionViewModel.SecretSession);
                    _logger.LogDebug("[Recreate] Session '{SessionId}' is secret session.", sessionId);
                    if (secretSessionViewModel.IsHybridSession)
                    {
                        _logger.LogDebug("[Recreate] Session '{SessionId}' is hybrid session.", sessionId);
                        // we have to create a new secret session then recreate the session
#if CORE_OTHER_VERSION // hybrid sessions (a local secret with Secret Server credentials) are opened by no built part (IsHybridSession is never set)
                        var newSession = await CreateSecretSessionAsync(
                            session.SourceSecret,
                            sessionId,
                            session.ProxySiteId);
                        await secretSessionViewModel.RecreateSession(newSession);
#endif
                    }
                    else
                    {
                        var reconnectedSession = await OpenSessionInternal(
                            ((ISessionViewModel)secretSessionViewModel).Secret as SecretServerSecret,
                            secretSessionViewModel.SecretSession.Launcher,
                            secretSessionViewModel.SecretSession.PromptFieldValue,
                            secretSessionViewModel.SecretSession.SiteId);

                        // the resolved session does not get the original session id
                        reconnectedSession.SessionId = sessionId;
                        _logger.LogDebug("[Recreate] Session '{SessionId}' Recreated session with id '{OldSecretServerSessionId} : {OldSessionId}'", sessionId, secretSessionViewModel.SecretSession.SecretServerSessionId, secretSessionViewModel.SecretSession.SessionId);
                        await secretSessionViewModel.RecreateSession(reconnectedSession);
                    }
                }
                else
                {
                    await session.RecreateSession();
                }
            }
            catch
            {
                await _navigationService.Close(session as MvxViewModel);
                _messenger.Publish(new SessionManagerSessionClosedMessage(this, session.SessionId, session.Group?.Id, ""), false);
            }
        }
        catch (Exception x)
        {
            // Cache this exception and throw after the RestoreAppState
            closeSessionException = x;
        }

        session.IsReconnecting = false;
        await _appWaitStateManager.RestoreAppState(scope);

        // Bubble up error after the restore app
        if (closeSessionException != null)
            ExceptionDispatchInfo.Capture(closeSessionException).Throw();
    }
}
