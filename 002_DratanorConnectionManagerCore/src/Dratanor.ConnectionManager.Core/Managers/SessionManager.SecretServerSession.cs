using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Dratanor.ConnectionManager.Core.Messages;
using Dratanor.ConnectionManager.Core.ViewModels.Sessions;
// using Dratanor.ConnectionManager.WebPasswords.Common.Models.Settings; (no part holds it; a namespace of this name would hide another one or a type the file names)
using Microsoft.Extensions.Logging;
using MvvmCross.Navigation;
// using Rebex.Networking; (nothing of it is used here)
// using Rebex.SshShell; (nothing of it is used here)
#pragma warning disable CS0618 // Type or member is obsolete

namespace Dratanor.ConnectionManager.Core.Managers
{
    using System.Diagnostics.CodeAnalysis;
    using Common.Constants;
    using Common.Models;
    using Common.Models.Actions;
    using Common.Security;
    using Common.Utilities;
    using DryIoc;
    using LocalStorage.Interfaces;
    using SecretServer;
    using Dratanor.ConnectionManager.SecretServer.Constants;
    // using Dratanor.ConnectionManager.SecretServer.DataProviders.Models; (no part holds it; a namespace of this name would hide another one or a type the file names)
    using Dratanor.ConnectionManager.SecretServer.Healtcheck;
    using Dratanor.ConnectionManager.SecretServer.Interfaces;
    using Dratanor.ConnectionManager.SecretServer.Messages;
    // using Dratanor.ConnectionManager.SecretServer.WebPasswords; (no part holds it; a namespace of this name would hide another one or a type the file names)
    using WebPasswords.Common.Gateway;
    using WebPasswords.Common.Interaction;
    using WebPasswords.Common.Models;
    using ViewModels.Navigation;
    // using IDialogResult = Dialogs.Interactions.IDialogResult; (names a type no part holds; unused here)
    // using IDialogService = Interactions.IDialogService; (names a type no part holds; unused here)
    // using SessionOptions = Models.Actions.SessionOptions; (names a type no part holds; unused here)

    public partial class SessionManager : ISessionManager
    {
        public async void WarningSecretServerSessionMessageReceived(WarningSecretServerSessionMessage message)
        {
            await this._sessionLock.WaitAsync();
            var ss = default(IWaitStateScope);

            try
            {
                if (this._sessions.TryGetValue(message.Session.SessionId, out var vm))
                {
                    ss = await this._appWaitStateManager.ActivateAppWaitState();

                    ////bring the session to the front
                    await this._navigationService.Navigate(new ActiveSessionViewModel { SessionId = vm.SessionId });

                    ////tell the user that the session is about to expire
                    await this._navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(new NotificationRequest("ss.session-expiry-title", message.Message, null, null, "ok") { Tag = message.Session.SessionId });
                }
            }
            finally
            {
                await this._appWaitStateManager.RestoreAppState(ss);

                ////release
                this._sessionLock.Release();
            }
        }

#if CORE_OTHER_VERSION // nothing calls it; ISecretServerDataProvider (launcher details health check) exists nowhere
        private async Task UpdateSecretLauncherDetailsHealthCheck(SecretServerSecret secret,  SecretLauncher newLauncher)
        {
            var repo = this._secretRepositories.GetRepository(secret.SecretRepositoryId) as SecretServerRepository;
            if(repo!.IsLocked)
                throw new InvalidOperationException("can't get healthcheck for a locked repository");

            using var scope = this._container.OpenScope();
            
            var secretApiProvider = scope.Resolve<ISecretServerDataProvider>();
            await secretApiProvider.Connect(repo);
            await secretApiProvider.UpdateSecretLauncherDetails(secret!.Id, newLauncher);
        }
#endif

        public async Task StopSessionRecording(string sessionId)
        {
            if (this._sessions.TryGetValue(sessionId, out var vm) && vm is ISecretSessionViewModel ssVM)
            {
                try
                {

                    ////stop recording
                    await this._secretSessionManager.StopSessionRecording(ssVM.SecretSession).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    this._logger.LogError("Failed to stop session recording", ex);
                }
            }
        }

        public async Task ConnectToSessionPage(string sessionId)
        {
            if (this._sessions.TryGetValue(sessionId, out var vm))
            {
                ////update the session status and try an take a screenshot of the current screen for the audit log
                if (vm is ISecretSessionViewModel ssVM)
                    await this._secretSessionManager.UpdateSessionClientConnected(ssVM.SecretSession, ssVM).ConfigureAwait(false);

                this._messenger.Publish(new SessionManagerSessionConnectedMessage(this, sessionId, vm.Group?.Id));
            }
        }
    }
}
