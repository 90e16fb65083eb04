using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Messages;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Dratanor.ConnectionManager.Core.ViewModels.Sessions;
using Dratanor.ConnectionManager.SecretServer;
using Dratanor.ConnectionManager.SecretServer.Constants;
using Dratanor.ConnectionManager.SecretServer.Messages;
using MvvmCross.Navigation;

namespace Dratanor.ConnectionManager.Core.Managers
{
    /// <summary>
    /// SessionManager members that the parts call and no part holds, written from their callers.
    /// </summary>
    public partial class SessionManager
    {
        // StartSecretSession: one launcher dialog at a time.
        private readonly SemaphoreSlim _selectLauncherSemaphore = new SemaphoreSlim(1, 1);
        // GetPromptFieldValue: one prompt dialog at a time.
        private readonly SemaphoreSlim _bulkPromptUserInputSem = new SemaphoreSlim(1, 1);
        // CreateSession(string, SecretServerSecret): one access request of a bulk open at a time.
        private readonly SemaphoreSlim bulkRequestLock = new SemaphoreSlim(1, 1);

        // CheckActiveSessionsRunning: a session whose tab is still shown.
        private static bool IsSessionActive(ISessionViewModel session) => !session.RemovedFromView;

        // CreateSession(string, SecretServerSecret): the access errors that UnlockSecretWithBulkData can clear by asking the user.
        private static bool IsAccessRequestRequired(AccessSecretError error)
        {
            switch (error)
            {
                case AccessSecretError.NotAccessed:
                case AccessSecretError.RequiresCheckout:
                case AccessSecretError.RequiresCheckoutAndComment:
                case AccessSecretError.ValidateSecretAccessCommentRequired:
                case AccessSecretError.SecretAccessDoubleLock:
                case AccessSecretError.SecretAccessApprovalPending:
                case AccessSecretError.SecretAccessMfaRequired:
                case AccessSecretError.SecretCheckoutPending:
                    return true;
            }

            return false;
        }

        // Ends the Secret Server session behind a session view model (EndSecretServerSession, CloseAllSessions).
        private async Task EndSecretServerSession(ISessionViewModel session)
        {
            if (session is ISecretSessionViewModel secretSessionViewModel && secretSessionViewModel.SecretSession != null)
            {
                await StopSecretSession(secretSessionViewModel.SecretSession);
            }
        }

        // CloseActiveSession, RecreateSession: the Secret Server session ends in 001's session manager (recording stops there).
        private Task StopSecretSession(ISecretSession secretSession)
        {
            return _secretSessionManager.CloseSession(secretSession);
        }

        // OnEndSecretSessionMessageReceived: the session is closed; the first match tells the user why.
        private async Task EndSecretSession(string sessionId, EndSecretServerSessionMessage message, ISecretSession secretSession, bool notifyUser)
        {
            await CloseSession(sessionId);

            if (notifyUser && !string.IsNullOrEmpty(message.ErrorMessage))
            {
                var request = new NotificationRequest(message.ErrorTitle, message: message.ErrorMessage, link: message.ErrorLink, linkText: message.ErrorLinkText) { Tag = sessionId };
                await _navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(request);
            }
        }

        // ISessionManager.CloseSessions (repository locked or deleted): the repository's sessions that must not outlive it.
        public async Task CloseSessions(string repositoryId)
        {
            foreach (var session in _sessions.Values.Where(s => s.Secret?.SecretRepositoryId == repositoryId && s.NeedSessionToClose()).ToList())
            {
                await CloseSession(session.SessionId);
            }
        }

        // The local storage is unloaded: the Secret Server sessions opened from it close.
        private async void OnLocalStorageUnloaded(LocalStorageUnloadedMessage message)
        {
            foreach (var session in _sessions.Values.OfType<ISecretSessionViewModel>().ToList())
            {
                await CloseSession(session.SessionId);
            }
        }
    }
}
