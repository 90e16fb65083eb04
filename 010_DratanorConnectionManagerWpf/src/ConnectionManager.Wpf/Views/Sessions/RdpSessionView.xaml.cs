/*
 * Hosts an RDP client control in a tabbed MvvmCross WPF view and relays between it and
 * RdpSessionViewModel. View-to-model command wrappers forward client events to view-model
 * commands: success, error, loss, sign-out, wait state and full-screen exit. Model-to-view
 * interactions let the view model close, screenshot, toggle full screen or recreate the session
 * here. The connection starts only after the bound RdpSecret arrives: its setter completes two
 * task sources that RunRdpConfiguration awaits before calling ConfigureRdpClient on the UI thread.
 * Size changes reported by the base class resize the client once that initial configuration task
 * has completed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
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
using JetBrains.Annotations;
using Microsoft.Extensions.Logging;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Wpf.Views;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Dratanor.ConnectionManager.Wpf.Views.Sessions
{
    /// <summary>
    ///     Interaction logic for RdpSessionView.xaml
    /// </summary>
    [TabPresentation(TabControl = "AppTabs", OpenNewTab = false, ShowInMainWindow = true)]
    public partial class RdpSessionView : BaseRdpSessionView, IMvxSessionView
    {
        /// <summary>
        /// Each view-to-model wrapper pairs this view with a selector for one RdpSessionViewModel
        /// command and is invoked from the matching RdpControl event handler.
        /// </summary>
        private readonly ViewToModelSimpleCommand<RdpSessionView, RdpSessionViewModel> connectionSuccededCommand;
        private readonly ViewToModelSimpleCommand<RdpSessionView, RdpSessionViewModel> fullScreenExitedCommand;
        private ViewToModelCommand<RdpSessionView, RdpSessionViewModel, string> connectionErrorCommand;
        private ViewToModelSimpleCommand<RdpSessionView, RdpSessionViewModel> connectionLostCommand;
        private ViewToModelSimpleCommand<RdpSessionView, RdpSessionViewModel> signOutUserDisconnectedCommand;
        private ViewToModelCommand<RdpSessionView, RdpSessionViewModel, bool> setWaitStateCommand;
        /// <summary>
        /// Each model-to-view interaction pairs a view-model interaction with the local method that
        /// carries it out on this view.
        /// </summary>
        private ModelToViewSimpleInteraction<RdpSessionView, RdpSessionViewModel> closeSessionInteraction;
        private readonly ModelToViewInteraction<RdpSessionView, RdpSessionViewModel, TakeScreenshotRequest> takeScreenshotInteraction;
        private ModelToViewSimpleInteraction<RdpSessionView, RdpSessionViewModel> enterFullScreenModeInteraction;
        private ModelToViewSimpleInteraction<RdpSessionView, RdpSessionViewModel> exitFullScreenModeInteraction;
        private readonly ModelToViewInteraction<RdpSessionView, RdpSessionViewModel, RdpSecret> recreateSessionInteraction;
        private readonly ILayoutManager layoutManager;
        /// <summary>
        /// The RdpSecret setter completes both sources together. RunContinuationsAsynchronously
        /// keeps awaiting continuations from running inline inside that setter.
        /// </summary>
        private readonly TaskCompletionSource<RdpSecret> rdpSecretReceived = new TaskCompletionSource<RdpSecret>(TaskCreationOptions.RunContinuationsAsynchronously);
        private readonly TaskCompletionSource<bool> layoutUpdated = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        /// <summary>
        /// Set by DetachSessionControl and cleared by FocusSessionControl after one use.
        /// </summary>
        private Window previousParentWindow;
        private Task initialConfiguratinTask;
        /// <summary>
        /// Client bounds captured by CloseSession, passed by RecreateSession so the new client
        /// starts at the same size.
        /// </summary>
        private Rectangle oldBounds;
        
        public RdpSessionView()
        {
            layoutManager = Mvx.IoCProvider.GetSingleton<ILayoutManager>();
            
            InitializeComponent();
            LayoutUpdated += RdpSessionView_LayoutUpdated;

            connectionSuccededCommand = new ViewToModelSimpleCommand<RdpSessionView, RdpSessionViewModel>(this, viewModel => viewModel.ConnectionSuccededCommand);
            connectionErrorCommand = new ViewToModelCommand<RdpSessionView, RdpSessionViewModel, string>(this, viewModel => viewModel.ConnectionErrorCommand);
            connectionLostCommand = new ViewToModelSimpleCommand<RdpSessionView, RdpSessionViewModel>(this, viewModel => viewModel.ConnectionLostCommand);
            signOutUserDisconnectedCommand = new ViewToModelSimpleCommand<RdpSessionView, RdpSessionViewModel>(this, viewModel => viewModel.SignOutUserDisconnectedCommand);
            setWaitStateCommand = new ViewToModelCommand<RdpSessionView, RdpSessionViewModel, bool>(this, viewModel => viewModel.SetWaitStateCommand);
            closeSessionInteraction = new ModelToViewSimpleInteraction<RdpSessionView, RdpSessionViewModel>(this, viewModel => viewModel.CloseSessionInteraction, CloseSession);
            takeScreenshotInteraction = new ModelToViewInteraction<RdpSessionView, RdpSessionViewModel, TakeScreenshotRequest>(this, viewModel => viewModel.TakeScreenshotInteraction, СreateScreenshot);
            enterFullScreenModeInteraction = new ModelToViewSimpleInteraction<RdpSessionView, RdpSessionViewModel>(this, viewModel => viewModel.EnterFullScreenModeInteraction, EnterFullScreenMode);
            exitFullScreenModeInteraction = new ModelToViewSimpleInteraction<RdpSessionView, RdpSessionViewModel>(this, viewModel => viewModel.ExitFullScreenModeInteraction, ExitFullScreenMode);
            recreateSessionInteraction = new ModelToViewInteraction<RdpSessionView, RdpSessionViewModel, RdpSecret>(this, viewModel => viewModel.RecreateSessionInteraction, RecreateSession);
            fullScreenExitedCommand = new ViewToModelSimpleCommand<RdpSessionView, RdpSessionViewModel>(this, viewModel => viewModel.FullScreenModeExitedCommand);

            // One-way binding: each change of the view model's RdpSecret runs this view's setter,
            // which is what starts the connection. The getter always returns null.
            var set = this.CreateBindingSet<RdpSessionView, RdpSessionViewModel>();
            set.Bind(this).For(i => i.RdpSecret).To(m => m.RdpSecret).OneWay();
            set.Apply();

            // Started here, but it waits on the secret. ReconectRdpWithNewSize checks this task so
            // it does not resize before configuration has begun.
            initialConfiguratinTask = RunRdpConfiguration();
        }

        protected override void ReconectRdpWithNewSize()
        {
            // Resizing is skipped until the initial configuration task has completed, and whenever
            // the client's AutoExpand setting is off.
            if (!initialConfiguratinTask.IsCompleted || !RdpControl.Settings.AutoExpand)
            {
                return;
            }

            Application.Current.Dispatcher.Invoke(async () =>
            {
                // The new size comes from the hosted WinForms control's bounds rather than from
                // this view's ActualWidth and ActualHeight.
                var windowClientArea = RdpControl.RdpWinFormControl.Bounds;

                RdpControl.UpdateSize(windowClientArea.Width, windowClientArea.Height);
            });
        }

        public void DetachSessionControl()
        {
            previousParentWindow = Window.GetWindow(this);
        }

        public void FocusSessionControl()
        {
            // A window remembered by DetachSessionControl gets keyboard focus once and is then
            // forgotten, before the RDP client itself takes focus.
            if (previousParentWindow != null)
            {
                Keyboard.Focus(previousParentWindow);
                previousParentWindow = null;
            }

            RdpControl.FocusClient();
        }

        [UsedImplicitly]
        public RdpSecret RdpSecret
        {
            get { return null; }
            set
            {
                // Only the first non-null secret counts. Once the source has completed, later
                // values and null are ignored, so neither SetResult is ever called twice.
                if (value != null && rdpSecretReceived.Task.Status != TaskStatus.RanToCompletion)
                {
                    rdpSecretReceived.SetResult(value);
                    layoutUpdated.SetResult(true);
                }
            }
        }

        private async Task RunRdpConfiguration()
        {
            // The continuation is not tied to the UI thread, so the configuration is dispatched to
            // it. The returned task completes once that dispatch returns, not when the connection
            // finishes.
            await Task.WhenAll(rdpSecretReceived.Task, layoutUpdated.Task).ContinueWith(x =>
            {
                Application.Current.Dispatcher.Invoke(async () =>
                {
                    await ConfigureRdpClient(rdpSecretReceived.Task.Result, false);
                });
            });
        }

        private async Task ConfigureRdpClient(RdpSecret secret, bool createInFullScreen, Rectangle? bounds = default)
        {
            // A client that already exists is only re-laid out, so a repeated call does nothing
            // beyond a layout update.
            if (RdpControl.IsClientCreated)
            { 
                RdpControl.UpdateLayout();
                return;
            }
            
            try
            {
                // Explicit bounds from RecreateSession win. Otherwise the layout manager supplies
                // the tab content area size for the view model's type.
                RdpControl.SetClientAreaSize(bounds ?? layoutManager.GetTabContentAreaSize(null, DataContext.GetType()));

                RdpControl.CreateClient();
                    
                // Handlers are attached after CreateClient and are removed again in CloseSession
                // before DestroyClient.
                RdpControl.OnConnectionError += RdpControl_OnConnectionError;
                RdpControl.OnConnectionLost += RdpControl_OnConnectionLost;
                RdpControl.OnConnectionSuccess += RdpControl_OnConnectionSuccess;
                RdpControl.OnFullScreenExit += RdpControl_OnFullScreenExit;
                RdpControl.OnSetWaitState += RdpControl_OnSetWaitState;
                RdpControl.OnSignOutUserDisconnected += RdpControl_OnSignOutUserDisconnected;
                RdpControl.FullScreenTitle = (DataContext as RdpSessionViewModel)?.Text;
                RdpControl.Settings.SetSettings(secret);
                RdpControl.CreateInFullScreen = createInFullScreen;

                // Exceptions thrown up to and during Connect are handled below. Errors raised as
                // OnConnectionError events go to RdpControl_OnConnectionError instead.
                await RdpControl.Connect();
            }
            catch (Exception e)
            {
                var logger = Mvx.IoCProvider.GetSingleton<Microsoft.Extensions.Logging.ILoggerFactory>().CreateLogger<RdpSessionView>();
                logger.LogError(e, "Session error");
                // The secret is logged only at Debug level, serialized with CustomContractResolver
                // so that its user name, password and credentials are dropped. A serialization
                // failure is swallowed so it does not stop the error handling below.
                if (logger.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Debug))
                {
                    try
                    {
                        var serializedSecret = JsonConvert.SerializeObject(secret, new JsonSerializerSettings() { ContractResolver = new CustomContractResolver() });
                        logger.LogDebug(serializedSecret);
                    }
                    catch 
                    {
                        // ignored
                    }
                }
               
                // A DetailedException is passed whole to the view model. Any other exception
                // becomes a connection error message naming the target address and the user.
                if (e is DetailedException)
                {
                    ((RdpSessionViewModel)DataContext).ProcessViewException(e);
                }
                else
                {
                    connectionErrorCommand.Execute($"Unable to connect to {RdpControl.GetTargetComputerAddress()} with user {secret.UserName}{Environment.NewLine}Error: {e.Message}");
                }
            }
        }

        private void RdpControl_OnSignOutUserDisconnected(object sender, EventArgs e)
        {
            signOutUserDisconnectedCommand.Execute();
        }

        private void RdpSessionView_LayoutUpdated(object sender, EventArgs e)
        {
            // Unsubscribes itself on the first layout pass with a non-zero height or width, and
            // sets no other state.
            if (ActualHeight > 0 || ActualWidth > 0)
            {
                LayoutUpdated -= RdpSessionView_LayoutUpdated;
            }
        }

        /// <summary>
        /// Mirrors the wait state in the UI. While waiting, the grid hosting the client is hidden
        /// but keeps its space, and the reconnecting panel shows with a wait cursor. Afterwards the
        /// panel collapses and the default cursor returns.
        /// </summary>
        private void RdpControl_OnSetWaitState(object sender, bool waitState)
        {
            setWaitStateCommand.Execute(waitState);

            if (waitState)
            {
                Cursor = Cursors.Wait;
                RdpGrid.Visibility = Visibility.Hidden;
                StackPanelReconnecting.Visibility = Visibility.Visible;
            }
            else
            {
                Cursor = null;
                StackPanelReconnecting.Visibility = Visibility.Collapsed;
                RdpGrid.Visibility = Visibility.Visible;
            }
        }

        private void RdpControl_OnFullScreenExit(object sender, EventArgs e)
        {
            fullScreenExitedCommand.Execute();
        }

        private void RdpControl_OnConnectionSuccess(object sender, EventArgs e)
        {
            connectionSuccededCommand.Execute();
        }

        private void RdpControl_OnConnectionLost(object sender, EventArgs e)
        {
            connectionLostCommand.Execute();
        }

        private void RdpControl_OnConnectionError(object sender, string e)
        {
            connectionErrorCommand.Execute($"Unable to connect to {RdpControl.GetTargetComputerAddress()} with user {RdpControl.Settings.UserName}{Environment.NewLine}Error: {e}");
        }

        private void CloseSession()
        {
            // Bounds are read before DestroyClient so that RecreateSession can rebuild the client
            // at the same size.
            oldBounds = RdpControl.RdpWinFormControl.Bounds;
            RdpControl.OnConnectionError -= RdpControl_OnConnectionError;
            RdpControl.OnConnectionLost -= RdpControl_OnConnectionLost;
            RdpControl.OnConnectionSuccess -= RdpControl_OnConnectionSuccess;
            RdpControl.OnFullScreenExit -= RdpControl_OnFullScreenExit;
            RdpControl.OnSetWaitState -= RdpControl_OnSetWaitState;
            RdpControl.OnSignOutUserDisconnected -= RdpControl_OnSignOutUserDisconnected;
            RdpControl.DestroyClient();
        }

        private void EnterFullScreenMode()
        {
            RdpControl.IsFullScreen = true;
        }

        private void ExitFullScreenMode()
        {
            RdpControl.IsFullScreen = false;
        }

        private void СreateScreenshot(TakeScreenshotRequest request)
        {
            // The result is returned through the request object rather than as a return value.
            request.Screenshot = RdpControl.GetScreenshot();
        }

        private async void RecreateSession(RdpSecret secret)
        {
            // Full-screen state is read from the old control before it is replaced, so the new
            // client is created in the same mode.
            var isInFullScreen = RdpControl.SafeIsFullScreen;
            // A fresh control becomes the only child of RdpGrid, and ConfigureRdpClient then wires
            // its events and connects with the given secret.
            RdpControl = new UserControls.RdpControl();
            RdpGrid.Children.Clear();
            RdpGrid.Children.Add(RdpControl);
            
            await ConfigureRdpClient(secret, isInFullScreen, oldBounds);
        }
        
        public void CleanResource()
        {
            // Disposal through the base class stops the resize timer and detaches the load, unload
            // and size handlers.
            Dispose(true);
        }
        
        /// <summary>
        /// Drops the user name, password and credentials properties from serialized types; it is
        /// used only for the debug log of a secret.
        /// </summary>
        private class CustomContractResolver : DefaultContractResolver
        {
            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                // Properties are filtered by name alone, so a property with one of these names is
                // dropped on every type serialized with this resolver.
                return base.CreateProperties(type, memberSerialization).Where(p => !propsToIgnore.Contains(p.PropertyName)).ToList();
            }

            static List<string> propsToIgnore = new List<string>()
            {
                nameof(RdpSecret.UserName),
                nameof(RdpSecret.Password),
                nameof(RdpSecret.Credentials)
            };
        }
    }
}
