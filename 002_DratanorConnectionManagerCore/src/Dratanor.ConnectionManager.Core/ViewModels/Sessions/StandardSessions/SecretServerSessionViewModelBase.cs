/*
 * Base view model for a session tab backed by a Secret Server secret. Prepare takes the secret
 * session from the request, derives the typed connection and flags protocol-handler launcher
 * sessions. RecreateSession later swaps in another secret session, resets the close flag and
 * cancellation source, and raises an interaction carrying the new connection. Tab image, title and
 * recording state are read from SecretSession, so it must be set before they are queried.
 * NeedSessionToClose decides from recording and checkout settings whether the session must be
 * closed.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Constants;
using Dratanor.ConnectionManager.Core.ExtraClasses;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.Core.Models.Requests;
using Dratanor.ConnectionManager.SecretServer;
using MvvmCross.ViewModels;

namespace Dratanor.ConnectionManager.Core.ViewModels.Sessions
{
    public abstract class SecretServerSessionViewModelBase<TRequest, TConection> : SessionViewModelBase<TRequest, SecretServerSecret>, ISecretSessionViewModel
        where TRequest : CreateSecretServerSessionRequest<TConection>
        where TConection: Secret
    {

        protected readonly ISessionNameProvider sessionNameProvider;

        private TConection connection;

        public SecretServerSessionViewModelBase(ISessionManager sessionManager, IAppWaitStateManager appWaitStateManager, ISessionNameProvider sessionNameProvider, IScreenshotsClientsManager screenshotsClientsManager, IAppSettings appSettings) : base(sessionManager, appWaitStateManager, screenshotsClientsManager, appSettings)
        {
            this.sessionNameProvider = sessionNameProvider;
            RecreateSecretSessionInteraction = new MvxInteraction<TConection>();
            // Split on commas with entries kept as strings, so a setting of "5,10,30" yields three
            // entries.
            AdjustableScreenshotIntervalList = appSettings.AdjustableScreenshotIntervalList.Split(',');
        }

        public override TabModelImage? Image
        {
            get => SecretSession.ShowRecordingIndicator ? (TabModelImage?)TabModelImage.Recording : null;
        }

        public override string Text => sessionNameProvider.CreateSessionName(SecretSession);

        public override bool IsVideoRecording => SecretSession.SessionRecordingRequired;

        public MvxInteraction<TConection> RecreateSecretSessionInteraction { get; set; }

        public ISecretSession SecretSession { get; set; }

        public TConection Connection
        {
            get => connection;
            protected set
            {
                connection = value;
                // The hook runs after the field is stored, so overrides of OnConnectionChanged
                // already see the new value.
                OnConnectionChanged();
            }
        }

        public bool IsHybridSession { get; set; }

        public string[] AdjustableScreenshotIntervalList { get; set; }

        public override void Prepare(TRequest request)
        {
            base.Prepare(request);
            SecretSession = request.SecretSession;
            IsExternalLauncherSession = request.Secret is ProtocolHandlerLauncherSecret;
            // The as cast leaves Connection null when the secret is not of type TConection.
            Connection = SecretSession.Secret as TConection;
        }

        protected virtual void OnConnectionChanged()
        { }

        public object CreateScreenshot()
        {
            return ScreenShot;
        }

        public virtual Task RecreateSession(ISecretSession secretSession)
        {
            // Resets closeTabFlag to 0 only if it is currently 1; the returned previous value is
            // not used.
            int tmp =  Interlocked.CompareExchange(ref closeTabFlag, 0, 1);

            SecretSession = secretSession;
            Connection = secretSession.Secret as TConection;
            // A new token source replaces the one used by the previous session.
            cancelTokenSource = new CancellationTokenSource();
            // The interaction receives the new connection, which is null if the secret is not a
            // TConection.
            RecreateSecretSessionInteraction.Raise(Connection);
            // No asynchronous work is done; the task is already completed.
            return Task.FromResult(0);
        }

        public override bool NeedSessionToClose()
        {
            if (SecretSession != null)
            {
                if (SecretSession.SessionRecordingRequired)
                {
                    return true;
                }

                var secretServerSecret = SecretSession.SecretServerSecret;
                if (secretServerSecret != null)
                {
                    // Returns false only when the secret is not checked out and has neither
                    // checkout, approval nor double lock enabled; any one of these makes the
                    // method return true.
                    if (!secretServerSecret.CheckedOut &&
                       !secretServerSecret.CheckoutEnabled &&
                       !secretServerSecret.RequiresApproval &&
                       !secretServerSecret.DoubleLockEnabled)
                        return false;
                    return true;
                }
            }

            // Reached when there is no SecretSession, or when recording is not required and
            // SecretServerSecret is null.
            return base.NeedSessionToClose();
        }
    }
}
