/*
 * Hosts an SSH terminal control inside a tab and connects it once the view model supplies
 * connection settings. The constructor resolves services, wires view-to-model commands that
 * forward terminal events (success, loss, error, wait state), wires model-to-view interactions
 * (close, screenshot, full screen, recreate, send commands or keys), binds the secret one-way and
 * starts RunSshConfiguration. That task waits on two completion sources that the SshSecret setter
 * completes together, then on the dispatcher asks for missing credentials if needed and connects.
 * Full-screen mode moves the same SshControl between ContentGrid and a separate window and back,
 * and a non-null fullScreenWindow marks that state.
 */
#region

using System;
using System.ComponentModel;
using System.Linq;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Dratanor.ConnectionManager.Core.Interactions;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.Core.ViewModels.Sessions;
using Dratanor.ConnectionManager.SecureStrings;
using Dratanor.ConnectionManager.Wpf.Interactions;
using Dratanor.ConnectionManager.Wpf.Managers;
using Dratanor.ConnectionManager.Wpf.Models;
using Dratanor.ConnectionManager.Wpf.UserControls;
using Dratanor.ConnectionManager.Wpf.Views.Dialogs;
using Dratanor.ConnectionManager.Wpf.Attributes;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Wpf.Utills;
using Microsoft.Extensions.Logging;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Wpf.Views;

#endregion

namespace Dratanor.ConnectionManager.Wpf.Views.Sessions
{
    [TabPresentation(ShowInMainWindow = true, TabControl = "AppTabs", OpenNewTab = false)]
    public partial class SshSessionView : MvxWpfView, IMvxSessionView
    {
        /// <summary>
        /// Completed by the SshSecret setter with the first non-null secret;
        /// RunContinuationsAsynchronously keeps the waiting continuation from running inline inside
        /// that setter call.
        /// </summary>
        private readonly TaskCompletionSource<SshSecret> secretReceived =
            new TaskCompletionSource<SshSecret>(TaskCreationOptions.RunContinuationsAsynchronously);

        /// <summary>
        /// Second gate awaited with secretReceived; it is completed only in the SshSecret setter,
        /// at the same moment as the secret, and never by the LayoutUpdated handler.
        /// </summary>
        private readonly TaskCompletionSource<bool> layoutUpdated =
            new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        private readonly ISessionManager sessionManager;
        private readonly ILocalization localization;
        private ViewToModelCommand<SshSessionView, SshSessionViewModel, string> connectionErrorCommand;
        private readonly ViewToModelSimpleCommand<SshSessionView, SshSessionViewModel> fullScreenExitedCommand;
        private ViewToModelSimpleCommand<SshSessionView, SshSessionViewModel> connectionLostCommand;
        private ViewToModelSimpleCommand<SshSessionView, SshSessionViewModel> connectionSuccededCommand;
        private ViewToModelCommand<SshSessionView, SshSessionViewModel, bool> setWaitStateCommand;

        private ModelToViewSimpleInteraction<SshSessionView, SshSessionViewModel> closeSessionInteraction;
        private readonly ModelToViewInteraction<SshSessionView, SshSessionViewModel, TakeScreenshotRequest>
            takeScreenshotInteraction;

        private ModelToViewSimpleInteraction<SshSessionView, SshSessionViewModel> enterFullScreenModeInteraction;
        private ModelToViewSimpleInteraction<SshSessionView, SshSessionViewModel> exitFullScreenModeInteraction;
        private ModelToViewInteraction<SshSessionView, SshSessionViewModel, string[]> executeCommandInteraction;
        private ModelToViewInteraction<SshSessionView, SshSessionViewModel, ConsoleKey> executeConsoleKeyInteraction;
        private ModelToViewInteraction<SshSessionView, SshSessionViewModel, SshSecret> recreateSessionInteraction;

        /// <summary>
        /// Non-null only while the terminal sits in the full-screen window; focus, resize, exit and
        /// close code check it to learn where SshControl currently lives.
        /// </summary>
        private SshSessionFullScreenWindow fullScreenWindow;
        private readonly ILayoutManager layoutManager;
        private readonly IAppSettings appSettings;
        /// <summary>
        /// Holds the configuration task started in the constructor; nothing in this class awaits
        /// it.
        /// </summary>
        private Task task;

        /// <summary>
        /// Null until DataContext holds an SshSessionViewModel; code reading Model.SessionId or
        /// Model.Text assumes it is set by then.
        /// </summary>
        private SshSessionViewModel Model => DataContext as SshSessionViewModel;

        /// <summary>
        ///     UserName
        /// </summary>
        private string UserName { get; set; }

        /// <summary>
        ///     SecurePassword
        /// </summary>
        private SecureString SecurePassword { get; set; }

        /// <summary>
        /// Target of the one-way binding from the view model; the getter returns null, so the
        /// property only carries a value inward.
        /// </summary>
        public SshSecret SshSecret
        {
            get { return null; }
            set
            {
                // The completion check makes later bound values be ignored, so only the first
                // non-null secret starts a connection, and a second SetResult, which would throw,
                // is never attempted.
                if ((value != null) && (secretReceived.Task.Status != TaskStatus.RanToCompletion))
                {
                    secretReceived.SetResult(value);
                    layoutUpdated.SetResult(true);
                }
            }
        }

        public SshSessionView()
        {
            InitializeComponent();
            Loaded += SshSessionView_Loaded;
            LayoutUpdated += SshSessionView_LayoutUpdated;

            // Services are taken as singletons from the MvvmCross IoC container, so they must be
            // registered before this view is constructed.
            localization = Mvx.IoCProvider.GetSingleton<ILocalization>();
            sessionManager = Mvx.IoCProvider.GetSingleton<ISessionManager>();
            layoutManager = Mvx.IoCProvider.GetSingleton<ILayoutManager>();
            appSettings = Mvx.IoCProvider.GetSingleton<IAppSettings>();

            connectionErrorCommand =
                new ViewToModelCommand<SshSessionView, SshSessionViewModel, string>(this,
                    viewModel => viewModel.ConnectionErrorCommand);

            fullScreenExitedCommand =
                new ViewToModelSimpleCommand<SshSessionView, SshSessionViewModel>(this,
                    viewModel => viewModel.FullScreenModeExitedCommand);

            connectionLostCommand =
                new ViewToModelSimpleCommand<SshSessionView, SshSessionViewModel>(this,
                    viewModel => viewModel.ConnectionLostCommand);

            connectionSuccededCommand =
                new ViewToModelSimpleCommand<SshSessionView, SshSessionViewModel>(this,
                    viewModel => viewModel.ConnectionSuccededCommand);

            setWaitStateCommand = new ViewToModelCommand<SshSessionView, SshSessionViewModel, bool>(this,
                viewModel => viewModel.SetWaitStateCommand);

            // Each interaction pairs a view-model interaction with a handler in this class,
            // letting the model drive the view without holding a reference to it.
            closeSessionInteraction =
                new ModelToViewSimpleInteraction<SshSessionView, SshSessionViewModel>(
                    this,
                    viewModel => viewModel.CloseSessionInteraction,
                    CloseSession);

            takeScreenshotInteraction =
                new ModelToViewInteraction<SshSessionView, SshSessionViewModel, TakeScreenshotRequest>(
                    this,
                    viewModel => viewModel.TakeScreenshotInteraction,
                    СreateScreenshot);

            enterFullScreenModeInteraction =
                new ModelToViewSimpleInteraction<SshSessionView, SshSessionViewModel>(
                    this,
                    viewModel => viewModel.EnterFullScreenModeInteraction,
                    EnterFullScreenMode);

            exitFullScreenModeInteraction =
                new ModelToViewSimpleInteraction<SshSessionView, SshSessionViewModel>(
                    this,
                    viewModel => viewModel.ExitFullScreenModeInteraction,
                    ExitFullScreenMode);

            recreateSessionInteraction =
                new ModelToViewInteraction<SshSessionView, SshSessionViewModel, SshSecret>(
                    this,
                    viewModel => viewModel.RecreateSessionInteraction,
                    RecreateSession);

            executeCommandInteraction =
                new ModelToViewInteraction<SshSessionView, SshSessionViewModel, string[]>(
                    this,
                    viewModel => viewModel.ExecuteCommandInteraction,
                    ExecuteCommand);

            executeConsoleKeyInteraction =
                new ModelToViewInteraction<SshSessionView, SshSessionViewModel, ConsoleKey>(
                    this,
                    viewModel => viewModel.ExecuteConsoleKeyInteraction,
                    ExecuteConsoleKey);

            var set = this.CreateBindingSet<SshSessionView, SshSessionViewModel>();
            set.Bind(this).For(i => i.SshSecret).To(m => m.SshSecret).OneWay();
            set.Apply();

            // Started after the binding is applied; it makes progress only once the SshSecret
            // setter has completed both gates.
            task = RunSshConfiguration();
        }

        /// <summary>
        ///     DetachSessionControl
        /// </summary>
        public void DetachSessionControl()
        {
            // Moves keyboard focus from the terminal to the hosting window; if the view is not in
            // a window there is nothing to focus.
            var window = Window.GetWindow(this);

            if (window == null) return;

            Keyboard.Focus(window);
        }

        /// <summary>
        ///     FocusSessionControl
        /// </summary>
        public void FocusSessionControl()
        {
            // In full-screen mode focus is left to the full-screen window.
            if (fullScreenWindow == null)
                SshControl.FocusClient();
        }

        /// <summary>
        ///     UpdateSizeSessionControl
        /// </summary>
        public void UpdateSizeSessionControl(DragSupportTabControl tabControl)
        {
            // Resizing applies only to an existing client embedded in the tab, not while it is
            // shown in the full-screen window.
            if (SshControl.IsClientCreated && fullScreenWindow == null)
            {
                SshControl.SetClientSizeArea(layoutManager.GetTabContentAreaSize(tabControl));
            }
        }

        /// <summary>
        ///     ConfigureSshTerminal
        /// </summary>
        /// <param name="secret"></param>
        /// <returns></returns>
        private async Task ConfigureSshTerminal(SshSecret secret)
        {
            // Guard so a client is configured and connected only once.
            if (SshControl.IsClientCreated)
                return;

            // Prompts unless a username exists together with a password or a private key file.
            // Example: username "admin", empty password, key file "id.key": the first clause is
            // true, the second false, so no prompt; with no username both clauses hold and the
            // dialog opens.
            if ((string.IsNullOrWhiteSpace(secret.UserName) || secret.Password.IsNullOrEmpty()) &&
                (string.IsNullOrWhiteSpace(secret.PrivateKeyFile) || string.IsNullOrWhiteSpace(secret.UserName)))
            {
                var request2 = new ConfirmUsernamePasswordRequest
                {
                    Tag = Model.SessionId,
                    UserName = secret.UserName
                };

                var response2 = await sessionManager.SessionToUserInterraction<ConfirmUsernamePasswordDialogViewModel,
                    ConfirmUsernamePasswordRequest, ConfirmUsernamePasswordResponse>(Model.SessionId, request2);

                if (response2.Result)
                {
                    secret.UserName = response2.UserName;
                    // Only username and password come from the dialog; the private key file in the
                    // secret is left as it was.
                    secret.Password = response2.Password.ToSecStr();
                }
                else
                {
                    // Cancelling the dialog reports the session as lost to the view model and no
                    // client is created.
                    connectionLostCommand.Execute();

                    return;
                }
            }

            // ConnectSshTerminal reads UserName and SecurePassword from these properties, not from
            // the secret, so they must be set first; RecreateSession later reuses the values
            // stored here.
            SecurePassword = secret.Password.ToSecureString();
            UserName = secret.UserName;

            await ConnectSshTerminal(secret);
        }

        /// <summary>
        ///     ExitFullScreenMode
        /// </summary>
        private void ExitFullScreenMode()
        {
            // Reverses EnterFullScreenMode: the control goes back to ContentGrid and the window's
            // handlers are removed before Close, so the window's own events no longer reach this
            // view.
            if (fullScreenWindow != null)
            {
                fullScreenWindow.MainGrid.Children.Remove(SshControl);
                ContentGrid.Children.Add(SshControl);

                fullScreenWindow.OnMinimizeWindow -= FullScreenWindow_StateChanged;
                fullScreenWindow.OnCloseWindow -= FullScreenWindow_OnCloseWindow;

                fullScreenWindow.Close();
                fullScreenWindow = null;

                UpdateFullScreenControlsVisibility(false);
            }

            // Runs whether or not the view was in full-screen mode.
            SshControl.FocusClient();
        }

        private void UpdateFullScreenControlsVisibility(bool visible)
        {
            // Hidden rather than Collapsed keeps the layout space of the overlay elements.
            var state = visible ? Visibility.Visible : Visibility.Hidden;

            maskingBorder.Visibility = state;
            FullScreenText.Visibility = state;
            SwitchText.Visibility = state;
            ClickHereButton.Visibility = state;
        }

        private async Task ConnectSshTerminal(SshSecret secret)
        {
            // The client is created and sized to the current tab content area before any property
            // is set or event subscribed.
            SshControl.CreateClient();
            SshControl.SetClientSizeArea(layoutManager.GetTabContentAreaSize());

            SshControl.Secret = secret;
            SshControl.Server = secret.ComputerName;
            SshControl.Port = secret.Port;
            SshControl.UserName = UserName;
            SshControl.Password = SecurePassword;
            SshControl.PrivateKeyFile = secret.PrivateKeyFile;
            SshControl.Passphrase = secret.Passphrase != null ? secret.Passphrase.ToSecureString() : null;
            // Picks the first installed encoding whose display name equals CharacterSet; with no
            // match Encoding is left null.
            SshControl.Encoding = Encoding.GetEncodings().Where(e => e.DisplayName == secret.CharacterSet)
                .FirstOrDefault()?.GetEncoding();
            SshControl.TerminalFontSize = secret.FontSize;
            SshControl.FontFamilyName = secret.Font;
            SshControl.Tunnels = secret.Tunnels;
            SshControl.TerminalColors = secret.TerminalColors;
            // Handlers are added on every call, including from RecreateSession; CloseSession
            // removes them.
            SshControl.OnConnectionError += SshControl_OnConnectionError;
            SshControl.OnConnectionLost += SshControl_OnConnectionLost;
            SshControl.OnConnectionSuccess += SshControl_OnConnectionSuccess;
            SshControl.OnSetWaitState += SshControl_OnSetWaitState;

            // Outcomes of the connection reach the view model through the events subscribed above.
            await SshControl.Connect();
        }

        /// <summary>
        ///     RunSshConfiguration
        /// </summary>
        private async Task RunSshConfiguration()
        {
            // The continuation may run off the UI thread, so configuration is marshalled to the
            // application dispatcher where SshControl can be touched. Dispatcher.Invoke returns
            // once the async lambda reaches its first await, so this task does not wait for the
            // connection to finish.
            await Task.WhenAll(secretReceived.Task, layoutUpdated.Task)
                .ContinueWith(x => { Application.Current.Dispatcher.Invoke(async () =>
                    await ConfigureSshTerminal(secretReceived.Task.Result)); });
        }

        /// <summary>
        ///     CloseSession
        /// </summary>
        private void CloseSession()
        {
            // Unsubscribing first stops events raised during teardown from reaching the view
            // model.
            SshControl.OnConnectionError -= SshControl_OnConnectionError;
            SshControl.OnConnectionLost -= SshControl_OnConnectionLost;
            SshControl.OnConnectionSuccess -= SshControl_OnConnectionSuccess;
            SshControl.OnSetWaitState -= SshControl_OnSetWaitState;

            if (fullScreenWindow != null)
            {
                fullScreenWindow.OnMinimizeWindow -= FullScreenWindow_StateChanged;
                fullScreenWindow.OnCloseWindow -= FullScreenWindow_OnCloseWindow;

                // Dispatcher.Invoke runs Close on the UI thread, which WPF windows require.
                Application.Current.Dispatcher.Invoke(() => { fullScreenWindow.Close(); });
                fullScreenWindow = null;
            }

            SshControl.DestroyClient();
        }

        /// <summary>
        ///     СreateScreenshot
        /// </summary>
        /// <param name="request"></param>
        private void СreateScreenshot(TakeScreenshotRequest request)
        {
            // Fills the request object in place; the caller reads Screenshot from it after the
            // interaction.
            request.Screenshot = SshControl.GetScreenshot();
        }

        /// <summary>
        ///     EnterFullScreenMode
        /// </summary>
        private void EnterFullScreenMode()
        {
            fullScreenWindow = new SshSessionFullScreenWindow(Model.Text);

            // The same SshControl instance is moved: it is removed from ContentGrid before being
            // added to the window's grid, since a WPF element can have only one parent.
            ContentGrid.Children.Remove(SshControl);
            fullScreenWindow.MainGrid.Children.Add(SshControl);

            fullScreenWindow.OnMinimizeWindow += FullScreenWindow_StateChanged;
            fullScreenWindow.OnCloseWindow += FullScreenWindow_OnCloseWindow;

            fullScreenWindow.Show();
            SshControl.FocusClient();

            // Shows the mask and prompt controls over the now empty tab area.
            UpdateFullScreenControlsVisibility(true);
        }

        /// <summary>
        /// Replaces SshControl with a fresh control in ContentGrid and connects it with the given
        /// secret plus the UserName and SecurePassword stored by the earlier configuration; being
        /// async void, the interaction does not wait for the connection.
        /// </summary>
        private async void RecreateSession(SshSecret secret)
        {
            SshControl = new SshControl();
            ContentGrid.Children.Add(SshControl);
            await ConnectSshTerminal(secret);
        }

        /// <summary>
        ///     ExecuteCommand
        /// </summary>
        /// <param name="command"></param>
        private void ExecuteCommand(string[] command)
        {
            SshControl.ExecuteCommand(command);
        }

        /// <summary>
        /// ExecuteCosoleKey
        /// </summary>
        private void ExecuteConsoleKey(ConsoleKey key)
        {
            SshControl.ExecuteConsoleKey(key);
        }

        /// <summary>
        /// Fills the full-screen overlay texts from localization once the view is loaded.
        /// </summary>
        private void SshSessionView_Loaded(object sender, RoutedEventArgs e)
        {
            FullScreenText.Text = localization.GetText("SecretServerExternalAppSessionViewModel", "TextBlock_FullScreen");
            SwitchText.Text = localization.GetText("SecretServerExternalAppSessionViewModel", "TextBlock_Switch");
            ClickHereButton.Content = localization.GetText("SecretServerExternalAppSessionViewModel", "Button_Click");
        }

        /// <summary>
        /// Only unsubscribes itself once the view has a size and the control is enabled; it does
        /// not complete layoutUpdated.
        /// </summary>
        private void SshSessionView_LayoutUpdated(object sender, EventArgs e)
        {
            if ((ActualHeight > 0) || (ActualWidth > 0))
            {
                if (SshControl.IsEnabled)
                {
                    LayoutUpdated -= SshSessionView_LayoutUpdated;
                }
            }
        }

        /// <summary>
        ///     SshControl_OnSetWaitState
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="waitState"></param>
        private void SshControl_OnSetWaitState(object sender, bool waitState)
        {
            // Each terminal event handler forwards its value to the matching view-model command.
            setWaitStateCommand.Execute(waitState);
        }

        /// <summary>
        ///     SshControl_OnConnectionSuccess
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SshControl_OnConnectionSuccess(object sender, EventArgs e)
        {
            connectionSuccededCommand.Execute();
        }

        /// <summary>
        ///     SshControl_OnConnectionLost
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="canReconnect"></param>
        private async void SshControl_OnConnectionLost(object sender, bool canReconnect)
        {
            // A reconnect prompt appears only when the control reports that reconnecting is
            // possible; confirming lets the session manager recreate the session and skips the
            // lost report, while declining or no reconnect option reports the session as lost.
            if (canReconnect)
            {
                var request = new NotificationRequest("ssh_disconnected_title", null, "ssh_disconnected_reason", null, "reconnect_button", "close_button");
                var response = await sessionManager.SessionToUserInterraction<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(Model.SessionId, request);

                if (response.ConfirmButtonSelected)
                {
                    await sessionManager.RecreateSession(Model.SessionId);

                    return;
                }
            }

            connectionLostCommand.Execute();
        }

        /// <summary>
        ///     SshControl_OnConnectionError
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SshControl_OnConnectionError(object sender, string e)
        {
            connectionErrorCommand.Execute(e);
        }

        /// <summary>
        ///     FullScreenWindow_OnCloseWindow
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FullScreenWindow_OnCloseWindow(object sender, EventArgs e)
        {
            // Closing the full-screen window is reported to the view model as a lost connection.
            connectionLostCommand.Execute();
        }

        /// <summary>
        ///     FullScreenWindow_StateChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FullScreenWindow_StateChanged(object sender, EventArgs e)
        {
            // Attached to OnMinimizeWindow but acts only when the window is Maximized; it then
            // moves the control back as ExitFullScreenMode does and also tells the view model that
            // full-screen mode ended.
            if (fullScreenWindow.WindowState == WindowState.Maximized)
            {
                fullScreenWindow.MainGrid.Children.Remove(SshControl);
                ContentGrid.Children.Add(SshControl);

                fullScreenWindow.OnMinimizeWindow -= FullScreenWindow_StateChanged;
                fullScreenWindow.OnCloseWindow -= FullScreenWindow_OnCloseWindow;

                fullScreenWindow.Close();
                fullScreenWindow = null;

                UpdateFullScreenControlsVisibility(false);
                SshControl.FocusClient();

                fullScreenExitedCommand.Execute();
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Brings the full-screen window to the foreground through the Win32
            // SetForegroundWindow call using its window handle.
            var helper = new System.Windows.Interop.WindowInteropHelper(fullScreenWindow);
            Mvx.IoCProvider.GetSingleton<ILoggerFactory>().CreateLogger<SshSessionView>()
                .LogDebug("ActivateMainWidnow SshSessionView->Button_Click->SetForegroundMainWindow");
            WinapiUtils.User32.SetForegroundWindow(helper.Handle);
        }

        public void CleanResource()
        {
            // Cleanup is delegated entirely to Dispose.
            Dispose();
        }
    }
}
