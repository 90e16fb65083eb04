using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Dratanor.ConnectionManager.Core.Messages;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;
using Dratanor.ConnectionManager.Core.ViewModels.Sessions;
using Dratanor.ConnectionManager.SecretServer.Messages;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Dratanor.ConnectionManager.Core.Managers
{
    public partial class SessionManager : ISessionManager
    {
        #region  " MESSAGE RECEIVERS "

        /// <summary> Called when [inactivity secret server session message received].
        /// Called when an inactivity message is received by the session manager.  Asks the user
        /// whether to keep the session and closes it out when the user declines.
        /// </summary>
        /// <param name="message">The message.</param>
        private async void OnInactivitySecretServerSessionMessageReceived(InactivitySecretServerSessionMessage message)
        {
            IWaitStateScope? launchInProgress = null;
            try
            {
                await _sessionLock.WaitAsync();

                if (_sessions.TryGetValue(message.Session.SessionId, out var session))
                {
                    launchInProgress = await _appWaitStateManager.ActivateAppWaitState();
                    await _navigationService.Navigate(
                        new ActiveSessionViewModel { SessionId = session.SessionId });
                    
                    // Show inactivity dialog and wait for user's response
                    var inactivityDialogRequest = new SessionInactivityDialogRequest
                    {
                        InactivityMinutes = message.InactivityMinutes,
                        UserActionTimeoutMinutes = message.UserActionTimeoutMinutes
                    };
                    var keepAliveResponse = await _navigationService.Navigate<SessionInactivityDialogViewModel, 
                        SessionInactivityDialogRequest, BoolDialogResponse>(inactivityDialogRequest);

                    bool? keepAlive = keepAliveResponse?.Response;

                    // The user chose to close the session
                    if (keepAlive == false) 
                    {
                        _sessions.TryRemove(message.Session.SessionId, out session);

                        await session.CloseSession();
                        await _secretSessionManager.CloseSession(message.Session);
                        
                        await _appWaitStateManager.DeactivateAppWaitState(launchInProgress);
                        await _navigationService.Close(session as MvxViewModel);

                        _messenger.Publish(new SessionManagerSessionClosedMessage(
                            this,
                            session.SessionId,
                            session.Group?.Id,
                            ""));

                        session = null;
                    }
                }
            }
            finally
            {
                await _appWaitStateManager.RestoreAppState(launchInProgress);

                _sessionLock.Release();
            }
        }

        /// <summary> Called when [end secret session message received].
        /// Called when a end secret session message is received by the session manager.  Closes out
        /// the session and copies the session memory values to the secret.
        /// </summary>
        /// <param name="message">The message.</param>
        private async void OnEndSecretSessionMessageReceived(EndSecretServerSessionMessage message)
        {
            // If this session was implicitly opened by the broker and it did not contain
            // a session reference, end each session object that has a matching
            // secret; only the first match is flagged as such.
            if (message.Session is null) {
                var isFirstMatch = true;
                foreach (var item in _sessions.Values.ToList()) {

                    if (item is ISecretSessionViewModel localItem) {
                        var secretServerSecret = message.SecretServerSecret;

                        if (localItem.Secret.SecretRepositoryId == secretServerSecret?.SecretRepositoryId &&
                            localItem.Secret.Id == secretServerSecret?.Id) {

                            await EndSecretSession(item.SessionId,
                                                   message,
                                                   localItem.SecretSession,
                                                   isFirstMatch);

                            isFirstMatch = false;
                        }
                    }
                }
            }
            else {
                await EndSecretSession(message.Session.SessionId,
                                       message,
                                       message.Session,
                                       true);
            }
        }

        #endregion

        /// <summary> Stops this instance. </summary>
        public async void Stop()
        {
            await CloseAllSessions().ConfigureAwait(false);
        }

        /// <summary> Acquires the session lock. </summary>
        /// <returns> A Task object. </returns>
        public async Task WaitForSessionLock()
        {
            await _sessionLock.WaitAsync();
        }
    }
}
