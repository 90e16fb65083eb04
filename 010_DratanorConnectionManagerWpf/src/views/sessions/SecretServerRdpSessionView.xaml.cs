/*
 * Hosts a Remote Desktop session in a WPF tab and links it to SecretServerRdpSessionViewModel.
 * Commands pass control events (error, loss, success, wait state, full-screen exit, sign-out) up
 * to the view model, and interactions let the view model close, recreate, screenshot or toggle
 * full screen on the control. The constructor wires these links, binds the view model's RdpSecret
 * into this view, and starts a task that waits for the first non-null secret, then creates and
 * connects the client on the UI dispatcher. Closing saves the control bounds and destroys the
 * client; recreating builds a fresh RdpControl and reconnects at those bounds, keeping the
 * full-screen state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Dratanor.ConnectionManager.Common.Exceptions;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Interactions;
using Dratanor.ConnectionManager.Core.ViewModels.Sessions;
using Dratanor.ConnectionManager.Wpf.Attributes;
using Dratanor.ConnectionManager.Wpf.Interactions;
using Dratanor.ConnectionManager.Wpf.Managers;
using Dratanor.ConnectionManager.Wpf.Models;
using Dratanor.ConnectionManager.Wpf.UserControls;
using Microsoft.Extensions.Logging;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Drawing;
using System.Threading.Tasks;

namespace Dratanor.ConnectionManager.Wpf.Views.Sessions
{

    [TabPresentation(ShowInMainWindow = true, TabControl = "AppTabs", OpenNewTab = false)]
    public partial class SecretServerRdpSessionView : BaseRdpSessionView, IMvxSessionView
    {
        /// <summary>
        /// The full screen exited command.
        /// </summary>
        private readonly ViewToModelSimpleCommand<SecretServerRdpSessionView, SecretServerRdpSessionViewModel> fullScreenExitedCommand;


        /// <summary>
        /// The connection error command.
        /// </summary>
        private ViewToModelCommand<SecretServerRdpSessionView, SecretServerRdpSessionViewModel, string> connectionErrorCommand;

        /// <summary>
        /// The connection lost command.
        /// </summary>
        private ViewToModelSimpleCommand<SecretServerRdpSessionView, SecretServerRdpSessionViewModel> connectionLostCommand;

        /// <summary>
        /// The connection succeded command.
        /// </summary>
        private ViewToModelSimpleCommand<SecretServerRdpSessionView, SecretServerRdpSessionViewModel> connectionSuccededCommand;

        /// <summary>
        /// The sign out user disconnected command.
        /// </summary>
        private ViewToModelSimpleCommand<SecretServerRdpSessionView, SecretServerRdpSessionViewModel> signOutUserDisconnectedCommand;

        /// <summary>
        /// The set wait state command.
        /// </summary>
        private ViewToModelCommand<SecretServerRdpSessionView, SecretServerRdpSessionViewModel, bool> setWaitStateCommand;

        /// <summary>
        /// The close session interaction.
        /// </summary>
        private ModelToViewSimpleInteraction<SecretServerRdpSessionView, SecretServerRdpSessionViewModel> closeSessionInteraction;

        /// <summary>
        /// The enter full screen mode interaction.
        /// </summary>
        private ModelToViewSimpleInteraction<SecretServerRdpSessionView, SecretServerRdpSessionViewModel> enterFullScreenModeInteraction;

        /// <summary>
        /// The exit full screen mode interaction.
        /// </summary>
        private ModelToViewSimpleInteraction<SecretServerRdpSessionView, SecretServerRdpSessionViewModel> exitFullScreenModeInteraction;

        /// <summary>
        /// The take screenshot interaction.
        /// </summary>
        private ModelToViewInteraction<SecretServerRdpSessionView, SecretServerRdpSessionViewModel, TakeScreenshotRequest> takeScreenshotInteraction;

        /// <summary>
        /// The recreate session interaction.
        /// </summary>
        private readonly ModelToViewInteraction<SecretServerRdpSessionView, SecretServerRdpSessionViewModel, RdpSecret> recreateSessionInteraction;

        /// <summary>
        /// The layout manager.
        /// </summary>
        private readonly ILayoutManager layoutManager;


        /// <summary>
        /// Completed by the RdpSecret setter with the first non-null secret; RunRdpConfiguration
        /// reads its result to configure the client.
        /// </summary>
        private readonly TaskCompletionSource<RdpSecret> rdpSecretReceived = new TaskCompletionSource<RdpSecret>();
        /// <summary>
        /// Completed together with rdpSecretReceived in the RdpSecret setter, so
        /// RunRdpConfiguration's wait on both ends when the first secret arrives.
        /// </summary>
        private readonly TaskCompletionSource<bool> layoutUpdated = new TaskCompletionSource<bool>();


        /// <summary>
        /// The previous parent window.
        /// </summary>
        private Window previousParentWindow;
        /// <summary>
        /// Checked by ReconectRdpWithNewSize so resize requests are ignored until the initial
        /// configuration has run.
        /// </summary>
        private Task initialConfiguratinTask;
        /// <summary>
        /// Bounds of the WinForms RDP control saved by CloseSession and passed to
        /// ConfigureRdpClient by RecreateSession, so the new client gets the old size.
        /// </summary>
        private Rectangle oldBounds;

        /// <summary>
        /// Initializes a new instance of the <see cref="SecretServerRdpSessionView"/> class.
        /// </summary>
        public SecretServerRdpSessionView() : base()
        {
            // Resolved before any configuration runs because ConfigureRdpClient falls back to it
            // for the tab content size when no bounds are given.
            layoutManager = Mvx.IoCProvider.GetSingleton<ILayoutManager>();

            this.InitializeComponent();

            // The handler unsubscribes itself once the view has a non-zero width or height.
            this.LayoutUpdated += SecretServerRdpSessionView_LayoutUpdated;

            // Each command or interaction resolves its target member from the view model through
            // the lambda; interactions also name the local method run when the view model raises
            // them.
            this.connectionErrorCommand = new ViewToModelCommand<SecretServerRdpSessionView, SecretServerRdpSessionViewModel, string>(this, viewModel => viewModel.ConnectionErrorCommand);
            this.connectionLostCommand = new ViewToModelSimpleCommand<SecretServerRdpSessionView, SecretServerRdpSessionViewModel>(this, viewModel => viewModel.ConnectionLostCommand);
            this.connectionSuccededCommand = new ViewToModelSimpleCommand<SecretServerRdpSessionView, SecretServerRdpSessionViewModel>(this, viewModel => viewModel.ConnectionSuccededCommand);
            this.closeSessionInteraction = new ModelToViewSimpleInteraction<SecretServerRdpSessionView, SecretServerRdpSessionViewModel>(this, viewModel => viewModel.CloseSessionInteraction, CloseSession);
            this.setWaitStateCommand = new ViewToModelCommand<SecretServerRdpSessionView, SecretServerRdpSessionViewModel, bool>(this, viewModel => viewModel.SetWaitStateCommand);
            this.enterFullScreenModeInteraction = new ModelToViewSimpleInteraction<SecretServerRdpSessionView, SecretServerRdpSessionViewModel>(this, viewModel => viewModel.EnterFullScreenModeInteraction, EnterFullScreenMode);
            this.exitFullScreenModeInteraction = new ModelToViewSimpleInteraction<SecretServerRdpSessionView, SecretServerRdpSessionViewModel>(this, viewModel => viewModel.ExitFullScreenModeInteraction, ExitFullScreenMode);
            this.takeScreenshotInteraction = new ModelToViewInteraction<SecretServerRdpSessionView, SecretServerRdpSessionViewModel, TakeScreenshotRequest>(this, viewModel => viewModel.TakeScreenshotInteraction, СreateScreenshot);
            this.recreateSessionInteraction = new ModelToViewInteraction<SecretServerRdpSessionView, SecretServerRdpSessionViewModel, RdpSecret>(this, viewModel => viewModel.RecreateSecretSessionInteraction, RecreateSession);
            this.fullScreenExitedCommand = new ViewToModelSimpleCommand<SecretServerRdpSessionView, SecretServerRdpSessionViewModel>(this, viewModel => viewModel.FullScreenModeExitedCommand);
            this.signOutUserDisconnectedCommand = new ViewToModelSimpleCommand<SecretServerRdpSessionView, SecretServerRdpSessionViewModel>(this, viewModel => viewModel.SignOutUserDisconnectedCommand);

            var bindingSet = this.CreateBindingSet<SecretServerRdpSessionView, SecretServerRdpSessionViewModel>();

            // One-way binding: the view model pushes its secret into the setter, and the getter is
            // never used to read it back.
            bindingSet.Bind(this).For(i => i.RdpSecret).To(m => m.RdpSecret).OneWay();
            bindingSet.Apply();

            // Started in the constructor but only proceeds after the binding delivers a secret,
            // since it awaits the two completion sources.
            initialConfiguratinTask = RunRdpConfiguration();
        }


        public void DetachSessionControl()
        {
            // Saves the hosting window so FocusSessionControl can give keyboard focus back to it
            // after the control is moved.
            this.previousParentWindow = Window.GetWindow(this);
        }


        public void FocusSessionControl()
        {
            // The saved window is used once and then cleared, so later calls only focus the RDP
            // client.
            if (this.previousParentWindow != null)
            {
                Keyboard.Focus(this.previousParentWindow);
                this.previousParentWindow = null;
            }

            this.RdpControl.FocusClient();
        }


        public RdpSecret RdpSecret
        {
            // Always returns null; the property exists only as a binding target.
            get { return null; }

            set
            {
                // The status check keeps SetResult from running twice, which would throw on an
                // already completed source. Null values and every secret after the first are
                // ignored, so a new secret does not reconfigure an existing session.
                if (value != null && rdpSecretReceived.Task.Status != TaskStatus.RanToCompletion)
                {
                    rdpSecretReceived.SetResult(value);
                    layoutUpdated.SetResult(true);
                }
            }
        }


        private void SecretServerRdpSessionView_LayoutUpdated(object sender, EventArgs e)
        {
            // Once the view has a size in either dimension, the handler is removed, so it runs
            // only until the first sized layout pass.
            if (this.ActualHeight > 0 || this.ActualWidth > 0)
            {
                this.LayoutUpdated -= SecretServerRdpSessionView_LayoutUpdated;
            }
        }


        private void ExitFullScreenMode()
        {
            this.RdpControl.IsFullScreen = false;
        }

        protected override void ReconectRdpWithNewSize()
        {
            // Skips resizing until the initial configuration task has completed.
            if (!initialConfiguratinTask.IsCompleted)
                return;

            // Resizing applies only when the session settings ask the remote desktop to follow the
            // control size.
            if (!this.RdpControl.Settings.AutoExpand)
            {
                return;
            }

            Application.Current.Dispatcher.Invoke(async () => {

                // Uses the current bounds of the hosted WinForms control, so the remote session is
                // resized to the area the control really occupies.
                var bounds = this.RdpControl.RdpWinFormControl.Bounds;

                this.RdpControl.UpdateSize(bounds.Width, bounds.Height);
            });
        }


        private async Task RunRdpConfiguration()
        {
            // Waits for both completion sources, which the RdpSecret setter completes together,
            // then dispatches configuration to the UI thread.
            await Task.WhenAll(rdpSecretReceived.Task, layoutUpdated.Task)
                .ContinueWith(x =>
                {
                    // Dispatcher.Invoke returns once the async lambda reaches its first unfinished
                    // await, so this task can finish before the connection attempt does.
                    Application.Current.Dispatcher.Invoke(async () => {
                        await ConfigureRdpClient(
                            rdpSecretReceived.Task.Result,
                            false
                        );
                    });
                }
            );
        }


        /// <summary>
        /// Creates, configures and connects the client only if none exists; otherwise it just
        /// refreshes the control layout. Explicit bounds take priority over the tab content size
        /// from the layout manager.
        /// </summary>
        private async Task ConfigureRdpClient(RdpSecret secret, bool createFullScreen, Rectangle? bounds = null)
        {
            if (!this.RdpControl.IsClientCreated)
            {
                try
                {
                    // The client area size is set before CreateClient so the client is created at
                    // that size.
                    this.RdpControl.SetClientAreaSize(bounds ?? layoutManager.GetTabContentAreaSize(null, this.DataContext.GetType()));

                    // Event handlers are attached only after the client is created; if creation
                    // throws, none are attached and the catch block reports the error.
                    this.RdpControl.CreateClient();

                    this.RdpControl.OnConnectionError += this.RdpControl_OnConnectionError;
                    this.RdpControl.OnConnectionLost += this.RdpControl_OnConnectionLost;
                    this.RdpControl.OnConnectionSuccess += this.RdpControl_OnConnectionSuccess;
                    this.RdpControl.OnFullScreenExit += this.RdpControl_OnFullScreenExit;
                    this.RdpControl.OnSetWaitState += this.RdpControl_OnSetWaitState;
                    this.RdpControl.OnSignOutUserDisconnected += this.RdpControl_OnSignOutUserDisconnected;
                    // The full-screen title comes from the view model's Text; it is null when
                    // DataContext is not a SecretServerRdpSessionViewModel.
                    this.RdpControl.FullScreenTitle = (this.DataContext as SecretServerRdpSessionViewModel)?.Text;
                    this.RdpControl.Settings.SetSettings(secret);
                    // Set before Connect so the new client can start directly in full screen, as
                    // RecreateSession asks when the previous control was full screen.
                    this.RdpControl.CreateInFullScreen = createFullScreen;

                    await this.RdpControl.Connect();
                }
                catch (Exception ex)
                {
                    // Every failure is logged at Error level; the secret is logged as well only
                    // when Debug logging is enabled.
                    var logger = Mvx.IoCProvider.GetSingleton<ILoggerFactory>().CreateLogger<SecretServerRdpSessionView>();
                    logger.LogError(ex, "Session error");
                    if (logger.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Debug))
                    {
                        try
                        {
                            // Create a JSON.NET JsonSerializerSettings instance with a custom ContractResolver
                            var jsonSerializerSettings = new JsonSerializerSettings
                            {
                                ContractResolver = new CustomContractResolver()
                            };
                            // CustomContractResolver leaves UserName, Password and Credentials out
                            // of the serialized secret.
                            var serializedSecret = JsonConvert.SerializeObject(secret, jsonSerializerSettings);
                            // Any serialization failure is swallowed by the empty catch below, so
                            // debug logging cannot replace the original error or skip the
                            // reporting that follows.
                            logger.LogDebug(serializedSecret);
                        }
                        catch
                        {

                        }
                    }


                    // DetailedException instances go to the view model's own handler. Other errors
                    // become a connection-error message naming the target address and the secret's
                    // user name.
                    if (ex is DetailedException)
                    {
                        ((SecretServerRdpSessionViewModel)this.DataContext).ProcessViewException(ex);
                    }
                    else
                    {
                        // When the control reports no valid target, the message says the secret
                        // held no RDP target and keeps the original text in parentheses.
                        var responseText = this.RdpControl.IsTargetValid ? ex.Message : $"No RDP target provided in secret ({ex.Message})";
                        this.connectionErrorCommand.Execute($"Unable to connect to {this.RdpControl.GetTargetComputerAddress()} with user {secret.UserName}{Environment.NewLine}Error: {responseText}");
                    }
                }
            }
            else
            {
                // An existing client is not reconnected; only its layout is updated.
                this.RdpControl.UpdateLayout();
            }
        }

        /// <summary>
        /// The control_ on sign out user disconnected.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void RdpControl_OnSignOutUserDisconnected(object sender, EventArgs e)
        {
            // Forwards the control's sign-out disconnect event to the view model.
            this.signOutUserDisconnectedCommand.Execute();
        }

        /// <summary>
        /// The control_ on connection success.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void RdpControl_OnConnectionSuccess(object sender, EventArgs e)
        {
            // Forwards a successful connection to the view model.
            this.connectionSuccededCommand.Execute();
        }
        /// <summary>
        /// The control_ on connection lost.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void RdpControl_OnConnectionLost(object sender, EventArgs e)
        {
            // Forwards a lost connection to the view model.
            this.connectionLostCommand.Execute();
        }

        /// <summary>
        /// The control_ on connection error.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void RdpControl_OnConnectionError(object sender, string e)
        {
            // Uses the user name from the control's settings, which SetSettings filled from the
            // secret, to build the same message format as the exception path in
            // ConfigureRdpClient.
            this.connectionErrorCommand.Execute($"Unable to connect to {this.RdpControl.GetTargetComputerAddress()} with user {this.RdpControl.Settings.UserName}{Environment.NewLine}Error: {e}");
        }


        private void RdpControl_OnSetWaitState(object sender, bool waitState)
        {
            // The view model is told first, then the view switches between the reconnecting panel
            // and the session grid.
            this.setWaitStateCommand.Execute(waitState);

            if (waitState)
            {
                this.Cursor = Cursors.Wait;
                // Hidden keeps the grid's layout space while the reconnecting panel is shown; the
                // panel is collapsed again when waiting ends.
                this.RdpGrid.Visibility = Visibility.Hidden;
                this.StackPanelReconnecting.Visibility = Visibility.Visible;
            }
            else
            {
                this.Cursor = null;
                this.StackPanelReconnecting.Visibility = Visibility.Collapsed;
                this.RdpGrid.Visibility = Visibility.Visible;
            }
        }


        private void RdpControl_OnFullScreenExit(object sender, EventArgs e)
        {
            // Forwards the full-screen exit to the view model.
            this.fullScreenExitedCommand.Execute();
        }


        private void CloseSession()
        {
            // Saved before DestroyClient so RecreateSession can size the replacement client the
            // same way.
            oldBounds = this.RdpControl.RdpWinFormControl.Bounds;

            // Detaches all six handlers that ConfigureRdpClient attached, so the destroyed client
            // raises no further commands into the view model.
            this.RdpControl.OnConnectionError -= this.RdpControl_OnConnectionError;
            this.RdpControl.OnConnectionLost -= this.RdpControl_OnConnectionLost;
            this.RdpControl.OnConnectionSuccess -= this.RdpControl_OnConnectionSuccess;
            this.RdpControl.OnFullScreenExit -= this.RdpControl_OnFullScreenExit;
            this.RdpControl.OnSetWaitState -= this.RdpControl_OnSetWaitState;
            this.RdpControl.OnSignOutUserDisconnected -= this.RdpControl_OnSignOutUserDisconnected;

            this.RdpControl.DestroyClient();
        }

        /// <summary>
        /// The enter full screen mode.
        /// </summary>
        private void EnterFullScreenMode()
        {
            // Full screen is toggled on the control; exiting it raises OnFullScreenExit, which is
            // forwarded to the view model.
            this.RdpControl.IsFullScreen = true;
        }

        /// <summary>
        /// The сreate screenshot.
        /// </summary>
        /// <param name="request">
        /// The request.
        /// </param>
        private void СreateScreenshot(TakeScreenshotRequest request)
        {
            // Fills the request object in place; the view model reads the screenshot from the same
            // request after the interaction runs.
            request.Screenshot = this.RdpControl.GetScreenshot();
        }

        private async void RecreateSession(RdpSecret secret)
        {
            // Read before the control is replaced, because the new control would report the
            // default state.
            var shouldCreateFullScreen = this.RdpControl.SafeIsFullScreen;
            // A fresh control has no client, so ConfigureRdpClient takes its create-and-connect
            // branch.
            this.RdpControl = new RdpControl();
            this.RdpGrid.Children.Clear();

            this.RdpGrid.Children.Add(this.RdpControl);

            // oldBounds is a struct and never null, so the layout-manager fallback is not used
            // here; if CloseSession has not run, it is an empty rectangle with zero width and
            // height.
            await ConfigureRdpClient(secret, shouldCreateFullScreen, oldBounds);
        }

        /// <summary>
        /// The clean resource.
        /// </summary>
        public void CleanResource()
        {
            // Disposes through the base view's Dispose(bool).
            this.Dispose(true);
        }

        /// <summary>
        /// Filters by resolved JSON property name on every type it serializes, so matching
        /// properties are dropped at any nesting depth of the secret.
        /// </summary>
        private class CustomContractResolver : DefaultContractResolver
        {
            /// <summary>
            /// Shared by all resolver instances; names must match the JSON property names exactly,
            /// including case.
            /// </summary>
            private static List<string> propsToIgnore = new List<string> { "UserName", "Password", "Credentials" };
            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                return base.CreateProperties(type, memberSerialization)
                    .Where(p => !propsToIgnore.Contains(p.PropertyName)).ToList();
            }
        }
    }
}
