/*
 * Hosts an SSH terminal control in an application tab and links it to its view model in both
 * directions. The view model's SshSecret arrives through a one-way binding. The first non-null
 * value completes two task sources, which lets the configuration task started in the constructor
 * run on the UI dispatcher, ask for credentials if needed, and then connect. Events raised by the
 * terminal are forwarded to view-model commands. Model-to-view interactions call back into private
 * methods for commands, keys, screenshots, full-screen switching, closing and recreating the
 * session. Full-screen mode moves the one terminal control between ContentGrid and a separate
 * window, so fullScreenWindow decides where focus, sizing and cleanup apply.
 */
using Microsoft.Extensions.Logging;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Dratanor.ConnectionManager.SecureStrings;
using Dratanor.ConnectionManager.Wpf.Attributes;
using Dratanor.ConnectionManager.Wpf.Interactions;
using Dratanor.ConnectionManager.Wpf.Models;
using Dratanor.ConnectionManager.Wpf.Utills;

namespace Dratanor.ConnectionManager.Wpf.Views.Sessions
{
	[TabPresentation(ShowInMainWindow = true, TabControl = "AppTabs", OpenNewTab = false)]
	public partial class SecretServerSshSessionView : IMvxSessionView
	{
		/// <summary>
		/// Completed with the first non-null secret bound from the view model; RunSshConfiguration
		/// waits on it before configuring the terminal.
		/// </summary>
		private readonly TaskCompletionSource<Common.Models.SshSecret> secretReceived = new TaskCompletionSource<Common.Models.SshSecret>();
		/// <summary>
		/// Awaited together with secretReceived, but it is completed in the same SshSecret setter
		/// call, so both become ready at the same moment.
		/// </summary>
		private readonly TaskCompletionSource<bool> layoutUpdated = new TaskCompletionSource<bool>();
		private Core.Localization.ILocalization localization;
		private Core.Managers.ISessionManager sessionManager;
		private readonly ViewToModelSimpleCommand<SecretServerSshSessionView, Core.ViewModels.Sessions.SecretServerSshSessionViewModel> fullScreenExitedCommand;
		private ViewToModelCommand<SecretServerSshSessionView, Core.ViewModels.Sessions.SecretServerSshSessionViewModel, string> connectionErrorCommand;
		private ViewToModelSimpleCommand<SecretServerSshSessionView, Core.ViewModels.Sessions.SecretServerSshSessionViewModel> connectionLostCommand;
		private ViewToModelCommand<SecretServerSshSessionView, Core.ViewModels.Sessions.SecretServerSshSessionViewModel, bool> setWaitStateCommand;
		private readonly ViewToModelSimpleCommand<SecretServerSshSessionView, Core.ViewModels.Sessions.SecretServerSshSessionViewModel> connectionSuccededCommand;
		private ModelToViewInteraction<SecretServerSshSessionView, Core.ViewModels.Sessions.SecretServerSshSessionViewModel, string[]> executeCommandInteraction;
		private ModelToViewInteraction<SecretServerSshSessionView, Core.ViewModels.Sessions.SecretServerSshSessionViewModel, ConsoleKey> executeConsoleKeyInteraction;
		private ModelToViewSimpleInteraction<SecretServerSshSessionView, Core.ViewModels.Sessions.SecretServerSshSessionViewModel> closeSessionInteraction;
		private ModelToViewSimpleInteraction<SecretServerSshSessionView, Core.ViewModels.Sessions.SecretServerSshSessionViewModel> enterFullScreenModeInteraction;
		private ModelToViewSimpleInteraction<SecretServerSshSessionView, Core.ViewModels.Sessions.SecretServerSshSessionViewModel> exitFullScreenModeInteraction;
		private ModelToViewInteraction<SecretServerSshSessionView, Core.ViewModels.Sessions.SecretServerSshSessionViewModel, Core.Interactions.TakeScreenshotRequest> takeScreenshotInteraction;
		private readonly ModelToViewInteraction<SecretServerSshSessionView, Core.ViewModels.Sessions.SecretServerSshSessionViewModel, Common.Models.SshSecret> recreateSessionInteraction;
		private Views.Dialogs.SshSessionFullScreenWindow fullScreenWindow;
		/// <summary>
		/// Set once the user has typed credentials in the prompt dialog, so that RecreateSession
		/// keeps those values instead of the secret's own.
		/// </summary>
		private bool credentialsAskedFromUser;
		private readonly Managers.ILayoutManager layoutManager;
		private readonly Common.Interfaces.IAppSettings appSettings;
		/// <summary>
		/// Holds the configuration task started in the constructor; it finishes only after the
		/// secret arrives.
		/// </summary>
		private Task task;

		/// <summary>
		/// Commands forward terminal events up to the view model, and interactions route view-model
		/// requests to the private methods below. The binding is applied before the configuration
		/// task starts, so a secret that is already present can complete the task sources.
		/// </summary>
		public SecretServerSshSessionView()
		{
			this.InitializeComponent();
			this.Loaded += this.SshSessionView_Loaded;

			this.LayoutUpdated += this.SshSessionView_LayoutUpdated;

			this.localization = Mvx.IoCProvider.GetSingleton<Core.Localization.ILocalization>();
			this.sessionManager = Mvx.IoCProvider.GetSingleton<Core.Managers.ISessionManager>();
			this.layoutManager = Mvx.IoCProvider.GetSingleton<Managers.ILayoutManager>();
			this.appSettings = Mvx.IoCProvider.GetSingleton<Common.Interfaces.IAppSettings>();

			this.fullScreenExitedCommand = new ViewToModelSimpleCommand<SecretServerSshSessionView, Core.ViewModels.Sessions.SecretServerSshSessionViewModel>(this, viewModel => viewModel.FullScreenModeExitedCommand);
			this.connectionErrorCommand = new ViewToModelCommand<SecretServerSshSessionView, Core.ViewModels.Sessions.SecretServerSshSessionViewModel, string>(this, viewModel => viewModel.ConnectionErrorCommand);
			this.connectionLostCommand = new ViewToModelSimpleCommand<SecretServerSshSessionView, Core.ViewModels.Sessions.SecretServerSshSessionViewModel>(this, viewModel => viewModel.ConnectionLostCommand);
			this.connectionSuccededCommand = new ViewToModelSimpleCommand<SecretServerSshSessionView, Core.ViewModels.Sessions.SecretServerSshSessionViewModel>(this, viewModel => viewModel.ConnectionSuccededCommand);
			this.setWaitStateCommand = new ViewToModelCommand<SecretServerSshSessionView, Core.ViewModels.Sessions.SecretServerSshSessionViewModel, bool>(this, viewModel => viewModel.SetWaitStateCommand);
			this.executeCommandInteraction = new ModelToViewInteraction<SecretServerSshSessionView, Core.ViewModels.Sessions.SecretServerSshSessionViewModel, string[]>(this, viewModel => viewModel.ExecuteCommandInteraction, ExecuteCommand);
			this.executeConsoleKeyInteraction = new ModelToViewInteraction<SecretServerSshSessionView, Core.ViewModels.Sessions.SecretServerSshSessionViewModel, ConsoleKey>(this, viewModel => viewModel.ExecuteConsoleKeyInteraction, ExecuteConsoleKey);
			this.closeSessionInteraction = new ModelToViewSimpleInteraction<SecretServerSshSessionView, Core.ViewModels.Sessions.SecretServerSshSessionViewModel>(this, viewModel => viewModel.CloseSessionInteraction, CloseSession);
			this.enterFullScreenModeInteraction = new ModelToViewSimpleInteraction<SecretServerSshSessionView, Core.ViewModels.Sessions.SecretServerSshSessionViewModel>(this, viewModel => viewModel.EnterFullScreenModeInteraction, EnterFullScreenMode);
			this.exitFullScreenModeInteraction = new ModelToViewSimpleInteraction<SecretServerSshSessionView, Core.ViewModels.Sessions.SecretServerSshSessionViewModel>(this, viewModel => viewModel.ExitFullScreenModeInteraction, ExitFullScreenMode);
			this.takeScreenshotInteraction = new ModelToViewInteraction<SecretServerSshSessionView, Core.ViewModels.Sessions.SecretServerSshSessionViewModel, Core.Interactions.TakeScreenshotRequest>(this, viewModel => viewModel.TakeScreenshotInteraction, СreateScreenshot);
			this.recreateSessionInteraction = new ModelToViewInteraction<SecretServerSshSessionView, Core.ViewModels.Sessions.SecretServerSshSessionViewModel, Common.Models.SshSecret>(this, viewModel => viewModel.RecreateSecretSessionInteraction, RecreateSession);

			var bindingSet = this.CreateBindingSet<SecretServerSshSessionView, Core.ViewModels.Sessions.SecretServerSshSessionViewModel>();

			bindingSet.Bind(this)
				.For(i => i.SshSecret)
				.To(m => m.SshSecret)
				.OneWay();

			bindingSet.Apply();

			this.task = RunSshConfiguration();
		}

		/// <summary>
		/// A binding target only: the getter returns null, and the setter passes the first non-null
		/// secret into the waiting configuration task.
		/// </summary>
		public Common.Models.SshSecret SshSecret
		{
			get => null;
			set
			{
				// The status check prevents a second SetResult, which would throw
				// InvalidOperationException on a completed TaskCompletionSource, so later secrets
				// are ignored.
				if (value != null && this.secretReceived.Task.Status != TaskStatus.RanToCompletion)
				{
					this.secretReceived.SetResult(value);
					this.layoutUpdated.SetResult(true);
				}
			}
		}

		private Core.ViewModels.Sessions.SecretServerSshSessionViewModel Model => this.DataContext as Core.ViewModels.Sessions.SecretServerSshSessionViewModel;
		private string UserName { get; set; }
		private SecureString SecurePassword { get; set; }

		/// <summary>
		/// After both task sources complete, the continuation marshals ConfigureSshTerminal onto
		/// the application dispatcher, because it touches WPF controls.
		/// </summary>
		private async Task RunSshConfiguration()
		{
			await Task.WhenAll(secretReceived.Task, layoutUpdated.Task).ContinueWith(x => Application.Current.Dispatcher.Invoke(async () => await this.ConfigureSshTerminal(secretReceived.Task.Result)));
		}

		/// <summary>
		/// Moves keyboard focus to the hosting window, taking it off the terminal.
		/// </summary>
		public void DetachSessionControl()
		{
			Window window = Window.GetWindow(this);
			if (window != null)
			{
				Keyboard.Focus(window);
			}
		}

		/// <summary>
		/// In full-screen mode the terminal lives in another window, so focus is left alone here.
		/// </summary>
		public void FocusSessionControl()
		{
			if (this.fullScreenWindow == null)
				this.SshControl.FocusClient();
		}

		/// <summary>
		/// <see cref="IMvxSessionView"/>
		/// </summary>
		public void UpdateSizeSessionControl(UserControls.DragSupportTabControl tabControl)
		{
			// Resizing is skipped until the client exists and while the control is in the
			// full-screen window; there it is not sized by this tab.
			if (this.SshControl.IsClientCreated && this.fullScreenWindow == null)
			{
				var clientSize = this.layoutManager.GetTabContentAreaSize(tabControl);
				this.SshControl.SetClientSizeArea(clientSize);
			}
		}

		private void ExecuteCommand(string[] command)
		{
			this.SshControl.ExecuteCommand(command);
		}

		private void ExecuteConsoleKey(ConsoleKey key)
		{
			this.SshControl.ExecuteConsoleKey(key);
		}

		/// <summary>
		/// Returns at once if a client already exists, so repeated runs do not create a second
		/// connection.
		/// </summary>
		private async Task ConfigureSshTerminal(Common.Models.SshSecret secret)
		{
			if (this.SshControl.IsClientCreated)
			{
				return;
			}

			// A prompt is needed when the user name is blank, or when a password is missing and
			// there is no private key. For example, user "admin" with an empty password and a key
			// buffer gives false for the second clause, so there is no prompt. A blank user name
			// makes both clauses true.
			if ((string.IsNullOrWhiteSpace(secret.UserName) || secret.Password.IsNullOrEmpty())
				&& (secret.PrivateKeyBuffer == null || string.IsNullOrWhiteSpace(secret.UserName)))
			{
				var windows = await sessionManager.SessionToUserInterraction<Core.Dialogs.ViewModels.ConfirmUsernamePasswordDialogViewModel, Core.Dialogs.Interactions.ConfirmUsernamePasswordRequest, Core.Dialogs.Interactions.ConfirmUsernamePasswordResponse>(Model.SessionId, new Core.Dialogs.Interactions.ConfirmUsernamePasswordRequest
				{
					Tag = Model.SessionId,
					UserName = secret.UserName
				});

				// Cancelling the dialog reports a lost connection to the view model and skips
				// connecting entirely.
				if (windows.Result)
				{
					secret.UserName = windows.UserName;
					secret.Password = windows.Password.ToSecStr();
					this.credentialsAskedFromUser = true;
				}
				else
				{
					this.connectionLostCommand.Execute();
					return;
				}
			}

			// The credentials are kept on the view so that RecreateSession can reuse them for a
			// new control.
			this.SecurePassword = secret.Password.ToSecureString();
			this.UserName = secret.UserName;

			await this.ConnectSshTerminal(secret);
		}

		/// <summary>
		/// Hidden rather than Collapsed, so these overlay elements keep their layout space while
		/// not shown.
		/// </summary>
		private void UpdateFullScreenControlsVisibility(bool visible)
		{
			var visibility = visible ? Visibility.Visible : Visibility.Hidden;

			this.maskingBorder.Visibility = visibility;
			this.FullScreenText.Visibility = visibility;
			this.SwitchText.Visibility = visibility;
			this.ClickHereButton.Visibility = visibility;
		}

		/// <summary>
		/// Runs when the view model asks to leave full screen; the window's own maximize path is
		/// handled in FullScreenWindow_StateChanged.
		/// </summary>
		private void ExitFullScreenMode()
		{
			if (this.fullScreenWindow != null)
			{
				// A WPF element can have only one parent, so the control must be removed from the
				// window grid before it is added back to ContentGrid.
				this.fullScreenWindow.MainGrid.Children.Remove(this.SshControl);
				this.ContentGrid.Children.Add(this.SshControl);
				// The handlers are detached before Close, so events the window raises while
				// closing no longer reach this view.
				this.fullScreenWindow.OnMinimizeWindow -= this.FullScreenWindow_StateChanged;
				this.fullScreenWindow.OnCloseWindow -= this.FullScreenWindow_OnCloseWindow;

				Application.Current.Dispatcher.Invoke(() => this.fullScreenWindow.Close());
				this.fullScreenWindow = null;
				this.UpdateFullScreenControlsVisibility(false);
			}

			this.SshControl.FocusClient();
		}

		/// <summary>
		/// Configures every connection property of the control before Connect, using the
		/// credentials stored on the view rather than the secret's own user name and password.
		/// </summary>
		private async Task ConnectSshTerminal(Common.Models.SshSecret secret)
		{
			this.SshControl.CreateClient();
			this.SshControl.SetClientSizeArea(this.layoutManager.GetTabContentAreaSize(null));
			this.SshControl.Server = secret.ComputerName;
			this.SshControl.Secret = secret;
			this.SshControl.Port = secret.Port;
			this.SshControl.UserName = this.UserName;
			this.SshControl.Password = this.SecurePassword;
			this.SshControl.PrivateKeyBuffer = secret.PrivateKeyBuffer;
			this.SshControl.Passphrase = secret.Passphrase?.ToSecureString();
			// Matches the secret's CharacterSet against each EncodingInfo.DisplayName; if nothing
			// matches, the control receives a null encoding.
			this.SshControl.Encoding = Encoding.GetEncodings().Where(e => e.DisplayName == secret.CharacterSet).FirstOrDefault()?.GetEncoding();
			this.SshControl.TerminalFontSize = secret.FontSize;
			this.SshControl.TerminalColors = secret.TerminalColors;
			this.SshControl.FontFamilyName = secret.Font;
			this.SshControl.Tunnels = secret.Tunnels;
			// These subscriptions are added on every call, and CloseSession is where they are
			// removed.
			this.SshControl.OnConnectionError += this.SshControl_OnConnectionError;
			this.SshControl.OnConnectionLost += this.SshControl_OnConnectionLost;
			this.SshControl.OnConnectionSuccess += this.SshControl_OnConnectionSuccess;
			this.SshControl.OnSetWaitState += this.SshControl_OnSetWaitState;

			await this.SshControl.Connect();
		}

		/// <summary>
		/// Detaches the control's events and any full-screen window before destroying the client,
		/// so no handler runs against a torn-down session.
		/// </summary>
		private void CloseSession()
		{
			this.SshControl.OnConnectionError -= this.SshControl_OnConnectionError;
			this.SshControl.OnConnectionLost -= this.SshControl_OnConnectionLost;
			this.SshControl.OnConnectionSuccess -= this.SshControl_OnConnectionSuccess;
			this.SshControl.OnSetWaitState -= this.SshControl_OnSetWaitState;

			if (this.fullScreenWindow != null)
			{
				this.fullScreenWindow.OnMinimizeWindow -= this.FullScreenWindow_StateChanged;
				this.fullScreenWindow.OnCloseWindow -= this.FullScreenWindow_OnCloseWindow;

				Application.Current.Dispatcher.Invoke(() => this.fullScreenWindow.Close());
				this.fullScreenWindow = null;
			}

			// The client is destroyed last, after the full-screen window has been closed and the
			// control is no longer hosted there.
			this.SshControl.DestroyClient();
		}

		/// <summary>
		/// The model's Text is passed to the full-screen window, and the existing terminal control
		/// is moved into it rather than recreated, which keeps the live connection.
		/// </summary>
		private void EnterFullScreenMode()
		{
			this.fullScreenWindow = new Views.Dialogs.SshSessionFullScreenWindow(this.Model.Text);

			this.ContentGrid.Children.Remove(this.SshControl);
			this.fullScreenWindow.MainGrid.Children.Add(this.SshControl);
			this.fullScreenWindow.OnMinimizeWindow += this.FullScreenWindow_StateChanged;
			this.fullScreenWindow.OnCloseWindow += this.FullScreenWindow_OnCloseWindow;

			this.fullScreenWindow.Show();
			this.SshControl.FocusClient();
			// Shows the overlay text and button in the tab, which stays behind while the terminal
			// is in the other window.
			this.UpdateFullScreenControlsVisibility(true);
		}

		private void СreateScreenshot(Core.Interactions.TakeScreenshotRequest request)
		{
			request.Screenshot = this.SshControl.GetScreenshot();
		}

		/// <summary>
		/// Puts a fresh control in ContentGrid and connects it with the given secret. This is async
		/// void, so the caller does not wait for the connection.
		/// </summary>
		private async void RecreateSession(Common.Models.SshSecret secret)
		{
			this.SshControl = new UserControls.SshControl();
			this.ContentGrid.Children.Add(this.SshControl);

			// If the user typed credentials earlier, the stored values win over the secret's
			// values.
			if (!this.credentialsAskedFromUser)
			{
				this.SecurePassword = secret.Password.ToSecureString();
				this.UserName = secret.UserName;
			}

			await this.ConnectSshTerminal(secret);
		}

		/// <summary>
		/// Fills the overlay texts from the localization lookup once the view is loaded.
		/// </summary>
		private void SshSessionView_Loaded(object sender, RoutedEventArgs e)
		{
			this.FullScreenText.Text = this.localization.GetText("SecretServerExternalAppSessionViewModel", "TextBlock_FullScreen");
			this.SwitchText.Text = this.localization.GetText("SecretServerExternalAppSessionViewModel", "TextBlock_Switch");
			this.ClickHereButton.Content = this.localization.GetText("SecretServerExternalAppSessionViewModel", "Button_Click");
		}

		/// <summary>
		/// LayoutUpdated fires often, so this handler removes itself once the view has a non-zero
		/// height or width and the terminal control is enabled.
		/// </summary>
		private void SshSessionView_LayoutUpdated(object sender, EventArgs e)
		{
			if (this.ActualHeight > 0 || this.ActualWidth > 0)
			{
				if (this.SshControl.IsEnabled)
				{
					this.LayoutUpdated -= this.SshSessionView_LayoutUpdated;
				}
			}
		}

		private void SshControl_OnConnectionSuccess(object sender, EventArgs e)
		{
			this.connectionSuccededCommand.Execute();
		}

		/// <summary>
		/// When the loss can be recovered, the user picks between reconnecting through the session
		/// manager and closing. In all other cases the view model is told the connection was lost.
		/// </summary>
		private async void SshControl_OnConnectionLost(object sender, bool canReconnect)
		{
			if (canReconnect)
			{
				var response = await sessionManager.SessionToUserInterraction<Core.Dialogs.ViewModels.NotifyDialogViewModel, Core.Dialogs.Interactions.NotificationRequest, Core.Dialogs.Interactions.NotificationResponse>(Model.SessionId,
				   new Core.Dialogs.Interactions.NotificationRequest
				   {
					   Title = "ssh_disconnected_title",
					   Message = "ssh_disconnected_reason",
					   ConfirmButtonName = "reconnect_button",
					   CancelButtonName = "close_button",
					   Tag = Model.SessionId
				   });

				if (response.ConfirmButtonSelected)
				{
					await sessionManager.RecreateSession(Model.SessionId);
				}
				else
				{
					this.connectionLostCommand.Execute();
				}
			}
			else
			{
				this.connectionLostCommand.Execute();
			}
		}

		private void SshControl_OnConnectionError(object sender, string e)
		{
			this.connectionErrorCommand.Execute(e);
		}

		private void SshControl_OnSetWaitState(object sender, bool waitState)
		{
			this.setWaitStateCommand.Execute(waitState);
		}

		/// <summary>
		/// Closing the full-screen window is reported to the view model as a lost connection.
		/// </summary>
		private void FullScreenWindow_OnCloseWindow(object sender, EventArgs e)
		{
			this.connectionLostCommand.Execute();
		}

		/// <summary>
		/// Hooked to the window's minimize event, but it acts only when the window reports
		/// Maximized. It then returns the control to the tab and notifies the view model, which the
		/// model-initiated ExitFullScreenMode does not do.
		/// </summary>
		private void FullScreenWindow_StateChanged(object sender, EventArgs e)
		{
			if (this.fullScreenWindow.WindowState == WindowState.Maximized)
			{
				this.fullScreenWindow.MainGrid.Children.Remove(this.SshControl);
				this.ContentGrid.Children.Add(this.SshControl);

				this.fullScreenWindow.OnMinimizeWindow -= this.FullScreenWindow_StateChanged;
				this.fullScreenWindow.OnCloseWindow -= this.FullScreenWindow_OnCloseWindow;

				Application.Current.Dispatcher.Invoke(() => this.fullScreenWindow.Close());
				this.fullScreenWindow = null;
				this.UpdateFullScreenControlsVisibility(false);
				this.SshControl.FocusClient();
				this.fullScreenExitedCommand.Execute();
			}
		}

		/// <summary>
		/// Uses the full-screen window's Win32 handle to bring it to the foreground.
		/// </summary>
		private void Button_Click(object sender, RoutedEventArgs e)
		{
			var helper = new System.Windows.Interop.WindowInteropHelper(this.fullScreenWindow);
			MvvmCross.Mvx.IoCProvider.GetSingleton<ILoggerFactory>().CreateLogger<SecretServerSshSessionView>().LogDebug("ActivateMainWidnow SecretServerSshSessionView->Button_Click->SetForegroundMainWindow");
			WinapiUtils.User32.SetForegroundWindow(helper.Handle);
		}

		/// <summary>
		/// Delegates resource cleanup to Dispose.
		/// </summary>
		public void CleanResource()
		{
			this.Dispose();
		}
	}
}
