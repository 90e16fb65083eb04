/*
 * Drives a session tab that runs an external application from a stored secret instead of an
 * embedded protocol client. Prepare takes the connection from the base class and then adjusts the
 * screenshot interval and the caption. The full-screen button depends on three things:
 * IsEmbeddedMode, a one-way hide flag set by DisableFullScreenCommand, and the current full-screen
 * state. Closing always asks for confirmation through a dialog. Recreating the session is not
 * supported.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Constants;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.SecretServer;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

#pragma warning disable 4014

namespace Dratanor.ConnectionManager.Core.ViewModels.Sessions
{
    public class SecretServerExternalAppSessionViewModel : SecretServerSessionViewModelBase<CreateSecretServerExternalAppSessionRequest,ExternalApplicationSecret>
    {
        /// <summary>
        /// Backs IsEmbeddedMode; the name describes its effect, since embedded mode is one of the
        /// conditions for offering the full-screen button.
        /// </summary>
        private bool _displayFullScreenButton;
        /// <summary>
        /// Set once by DisableFullScreenCommand and never cleared here, so after that the
        /// full-screen button stays unavailable for this tab.
        /// </summary>
        private bool _hideFullScreenButton;
        private string _captionText;
        private ExternalApplicationSecret _externalApplicationSecret;
        private readonly IMvxNavigationService _navigationService;
        protected readonly ILocalization localization;
        /// <summary>
        /// Process-name fragments read from a comma-separated setting; Prepare switches to the
        /// custom screenshot interval when any fragment matches.
        /// </summary>
        private string[] _screenshotListSetting;
        private int _screenshotIntervalSetting;
        private bool _openInForeground;

        public SecretServerExternalAppSessionViewModel(ISessionManager sessionManager,     
                                    IErrorProcessingManager errorProcessingManager,
                                    IMvxNavigationService navigationService,
                                    IAppWaitStateManager appWaitStateManager,
                                    IAppSettings appSettings,
                                    ISessionNameProvider sessionNameProvider,
                                    IScreenshotsClientsManager screenshotsClientsManager,
                                    ILocalization localization)
            :base(sessionManager, appWaitStateManager, sessionNameProvider, screenshotsClientsManager, appSettings)
        {
            _navigationService = navigationService;
            this.localization = localization;
            // The tab counts as connected as soon as it is built, because the app is launched
            // externally and no connect step is tracked.
            isConnected = true;
            _screenshotListSetting = appSettings.AdjustableScreenshotIntervalList.Split(',');
            _screenshotIntervalSetting = appSettings.ScreenshotIntervalMilliseconds;

            DisableFullScreenCommand = new MvxCommand(() =>
            {
                _hideFullScreenButton = true;
                // Makes bound views call CanEnterFullScreen again now that the hide flag is set.
                EnterFullScreenModeCommand.RaiseCanExecuteChanged();
            });

            // Default caption, used when the client process is not preserved; Prepare may replace
            // it.
            CaptionText = string.Format(localization.GetText("Session.CaptionText", "WarningDismissText"), "Close");
        }

        /// <summary>
        /// Plain storage with no change notification, so bindings do not see later updates.
        /// </summary>
        public bool OpenInForeground
        {
            get { return _openInForeground; }
            set
            {
                _openInForeground = value;
            }
        }

        public IMvxCommand DisableFullScreenCommand { get; private set; }
        public override string Text
        {
            get
            {
                // Tab title such as "Db01 - [Toolbox]" for secret "Db01" and launcher "Toolbox".
                return Secret.Name + " - [" + SecretSession.Launcher.Name + "]";
            }
        }

        public override TabModelColor Color => TabModelColor.ExternalAppSessionTabColor;

        public ExternalApplicationSecret ExternalApplicationSecret
        {
            get => _externalApplicationSecret;
            set
            {
                _externalApplicationSecret = value;
                RaisePropertyChanged(nameof(ExternalApplicationSecret));
            }
        }

        public string CaptionText
        {
            get => _captionText;
            set
            {
                _captionText = value;
                RaisePropertyChanged(nameof(CaptionText));
            }
        }

        public bool IsEmbeddedMode
        {
            get { return _displayFullScreenButton; }
            set
            {
                _displayFullScreenButton = value;
                RaisePropertyChanged(nameof(IsEmbeddedMode));
                // Embedded mode is part of CanEnterFullScreen, so the command has to be
                // re-evaluated whenever it changes.
                EnterFullScreenModeCommand.RaiseCanExecuteChanged();
            }
        }

        public override void Prepare(CreateSecretServerExternalAppSessionRequest request)
        {
            // Runs first so that Connection is filled in before the checks below use it.
            base.Prepare(request);

            // Case-sensitive substring test against the full process path. With the setting
            // "putty,winscp" and the path C:\Tools\putty.exe, the first entry matches. Entries are
            // not trimmed, so a space after a comma becomes part of the text that must match.
            if (_screenshotListSetting.ToList().Where(s => Connection.ProcessName.Contains(s)).FirstOrDefault() != null)
            {
                SetCustomScreenshotInterval(_screenshotIntervalSetting);
            }
            ExternalApplicationSecret = Connection;
            if (ExternalApplicationSecret.PreserveClientProcess)
            {
                // The caption shows only the file name after the last backslash, for example
                // putty.exe from C:\Tools\putty.exe.
                CaptionText = string.Format(localization.GetText("Session.CaptionText", "WarningViewerSessionDodmissText"), ExternalApplicationSecret.ProcessName.Split('\\').Last());
            }
        }

        public override Task RecreateSession()
        {
            throw new NotSupportedException();
        }

        public override Task RecreateSession(ISecretSession secretSession)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// async void, so callers cannot await it; the session closes only after the user confirms.
        /// </summary>
        protected override async void CloseAction()
        {
            // Windows uses ProcessName split on backslashes and other platforms use MacProcessName
            // split on slashes. The last segment is the name shown in the dialog.
            var secretName = isWin ? ExternalApplicationSecret.ProcessName.Split('\\') : ExternalApplicationSecret.MacProcessName.Split('/');
            var result = await  _navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(
                  new ConfirmationRequest(
                      _externalApplicationSecret.PreserveClientProcess ? "Session.CloseWarningViewerTitle" : "Session.CloseWarningAppTitle",
                      secretName.LastOrDefault(),
                      secretName.Length>1?"AppName":null,
                      null));

            if (result)
            {
                await sessionManager.CloseSession(sessionId);
            }
        }

        protected override bool CanToggleFullScreen(int type)
        {
            return false;
        }

        protected override bool CanEnterFullScreen()
        {
            return IsEmbeddedMode && !_hideFullScreenButton && !IsInFullScreen;
        }

        protected override bool CanReconnect()
        {
            return false;
        }
    }
}
