/*
 * Replaces the main window's native maximize with a manual one that sizes the window to the
 * current screen's working area. It keeps two sets of bounds, prev (what Restore returns to) and
 * actual (last recorded), and saves the maximized flag and navigation pane width in user settings.
 * The constructor connects the view model's close interaction and close command, subscribes to the
 * main window's Loaded, StateChanged and LocationChanged events, and hooks a keyboard listener
 * that is unhooked on Unloaded. maximizeOnRestore marks the manually maximized state, and
 * ignoreMove stops programmatic moves from overwriting the restore position until a header drag
 * begins.
 */
using Dratanor.ConnectionManager.Core.Interactions;
using Dratanor.ConnectionManager.Core.ViewModels;
using Dratanor.ConnectionManager.Wpf.Interactions;
using Dratanor.ConnectionManager.Wpf.Managers;
using Dratanor.ConnectionManager.Wpf.Utills;
using MvvmCross;
using MvvmCross.Platforms.Wpf.Views;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using Screen = System.Windows.Forms.Screen;

namespace Dratanor.ConnectionManager.Wpf.Views
{
    /// <summary>
    /// Interaction logic for MainView.xaml
    /// </summary>
    public partial class MainView : MvxWpfView
    {
        /// <summary>
        /// True while the window is manually maximized; Maximize returns early when it is set, and
        /// Restore or a header drag clear it.
        /// </summary>
        private bool maximizeOnRestore;
        /// <summary>
        /// Set on minimize so StateChanged can tell that a later non-minimized state is a return
        /// from minimized.
        /// </summary>
        private bool isMinimized;
        /// <summary>
        /// Starts null, so the first LocationChanged always counts as a screen change.
        /// </summary>
        private string prevScreen;
        private bool headerMouseDown;
        /// <summary>
        /// The prev bounds are saved before maximizing and reapplied by Restore.
        /// </summary>
        private double prevHeight;
        private double prevWidth;
        private double prevTop;
        private double prevLeft;
        /// <summary>
        /// The actual bounds are the last recorded window bounds; at load they seed the prev
        /// bounds.
        /// </summary>
        private double actualHeight;
        private double actualWidth;
        private double actualTop;
        private double actualLeft;
        private readonly ModelToViewInteraction<MainView, MainViewModel, CloseWindowRequest> CloseWindowInteraction;
        private readonly ViewToModelCommand<MainView, MainViewModel, bool> exitCommand;
        private LowLevelKeyboardListener keybordListener;
        private bool isLoaded;
        /// <summary>
        /// Starts true so moves during startup are not recorded as the restore position; only a
        /// header drag sets it to false.
        /// </summary>
        private bool ignoreMove = true;
        private System.Drawing.Point currentWindowPosition = System.Windows.Forms.Control.MousePosition;

        public MainView()
        {
            this.InitializeComponent();

            // When the view model raises its close interaction, ExitApplicationAction shuts the
            // application down.
            this.CloseWindowInteraction = new ModelToViewInteraction<MainView, MainViewModel, CloseWindowRequest>(
                this,
                viewModel => viewModel.CloseWindowInteraction,
                this.ExitApplicationAction);

            this.exitCommand = new ViewToModelCommand<MainView, MainViewModel, bool>(
                this,
                viewModel => viewModel.CloseWindowCommand);

            // The handlers work on the application's main window rather than on this view, since
            // that window's bounds are what get changed.
            Application.Current.MainWindow.Loaded += this.MainWindowOnLoaded;
            Application.Current.MainWindow.StateChanged += this.MainWindow_StateChanged;
            Application.Current.MainWindow.LocationChanged += this.MainWindow_LocationChanged;

            // Unhooked again in MvxWpfView_Unloaded.
            keybordListener = new LowLevelKeyboardListener();
            keybordListener.HookKeyboard();
        }

        public void ExitCommand()
        {
            // Sends true to the view model's close command; the null check allows a call even when
            // the command field was never set.
            this.exitCommand?.Execute(true);
        }

        /// <summary>
        /// Seeding prev from the initial bounds means a Restore before any Maximize returns the
        /// window to its start bounds. If the last session ended maximized, the window is refitted
        /// to the working area.
        /// </summary>
        void MainWindowOnLoaded(object sender, RoutedEventArgs e)
        {
            var window = Application.Current.MainWindow;

            actualHeight = window.Height;
            actualWidth = window.Width;
            actualTop = window.Top;
            actualLeft = window.Left;

            prevHeight = actualHeight;
            prevWidth = actualWidth;
            prevTop = actualTop;
            prevLeft = actualLeft;

            if (Properties.Settings.Default.IsWindowMaximized)
            {
                this.RestoreMaximized();
            }
        }

        /// <summary>
        /// The screen check runs even while ignoreMove is set, so a maximized window that lands on
        /// another monitor is refitted to that monitor's working area.
        /// </summary>
        void MainWindow_LocationChanged(object sender, EventArgs e)
        {
            WindowInteropHelper wih = new WindowInteropHelper(Application.Current.MainWindow);
            Screen screen = Screen.FromHandle(wih.Handle);

            // check screen changed
            if (!screen.DeviceName.Equals(prevScreen))
            {
                if (Properties.Settings.Default.IsWindowMaximized)
                {
                    this.RestoreMaximized();
                }

                prevScreen = screen.DeviceName;
            }

            // While ignoreMove is set, programmatic moves such as maximizing must not overwrite
            // prevTop and prevLeft, which Restore needs.
            if (this.ignoreMove)
            {
                return;
            }

            var window = Application.Current.MainWindow;

            actualTop = window.Top;
            actualLeft = window.Left;
            prevTop = actualTop;
            prevLeft = actualLeft;
            prevScreen = screen.DeviceName;
        }

        /// <summary>
        /// A native maximize, for example from the system menu, is switched back to Normal and
        /// replaced by the manual Maximize.
        /// </summary>
        void MainWindow_StateChanged(Object sender, EventArgs e)
        {
            if (Application.Current.MainWindow.WindowState == WindowState.Maximized)
            {
                Application.Current.MainWindow.WindowState = WindowState.Normal;
                this.Maximize();
            }
            else if (Application.Current.MainWindow.WindowState != WindowState.Minimized)
            {
                // When a manually maximized window comes back from minimized, it is refitted to
                // the working area instead of being restored to its prev bounds.
                if (this.maximizeOnRestore && this.isMinimized)
                {
                    this.isMinimized = false;
                    this.RestoreMaximized();
                }
                else
                {
                    this.Restore();
                }
            }
            else if (Application.Current.MainWindow.WindowState == WindowState.Minimized)
            {
                // The size is recorded only when not maximized, so prev keeps the size the window
                // had before maximizing.
                this.isMinimized = true;
                if (!this.maximizeOnRestore)
                {
                    this.prevHeight = Application.Current.MainWindow.ActualHeight;
                    this.prevWidth = Application.Current.MainWindow.ActualWidth;
                }
                this.actualTop = Application.Current.MainWindow.Top;
                this.actualLeft = Application.Current.MainWindow.Left;
            }
        }

        /// <summary>
        /// Minimizes the window and updates the same flags as the Minimized branch of StateChanged;
        /// ignoreMove keeps the minimize move from being recorded.
        /// </summary>
        private void ButtonHide_Click(Object sender, RoutedEventArgs e)
        {
            this.ignoreMove = true;
            SystemCommands.MinimizeWindow(Application.Current.MainWindow);

            this.isMinimized = true;
            if (!this.maximizeOnRestore)
            {
                this.prevHeight = Application.Current.MainWindow.ActualHeight;
                this.prevWidth = Application.Current.MainWindow.ActualWidth;
            }
        }

        private void ButtonMaximize_Click(Object sender, RoutedEventArgs e)
        {
            this.Maximize();
        }

        private void ButtonClose_Click(Object sender, RoutedEventArgs e)
        {
            e.Handled = true;

            this.exitCommand.Execute(true);
        }

        /// <summary>
        /// Restores the saved bounds. Maximize makes this button visible and Restore hides it, so
        /// it shows only while the window is manually maximized.
        /// </summary>
        private void ButtonMinimize_Click(Object sender, RoutedEventArgs e)
        {
            this.Restore();
        }

        /// <summary>
        /// Dragging the header starts on the first move with the left button held after a header
        /// press. A maximized window first shrinks back to its prev size, so it is dragged at
        /// normal size. DragMove blocks until the button is released.
        /// </summary>
        private void Grid_MouseMove(Object sender, MouseEventArgs e)
        {
            if (this.headerMouseDown && e.LeftButton == MouseButtonState.Pressed)
            {
                // to avoid get here again
                this.headerMouseDown = false;
                // Lets LocationChanged record where the window is dropped as the new restore
                // position.
                this.ignoreMove = false;

                // Any drag ends the maximized state, so the saved flag is cleared before moving.
                Properties.Settings.Default.IsWindowMaximized = false;
                Properties.Settings.Default.Save();

                if (this.maximizeOnRestore)
                {
                    this.maximizeOnRestore = false;

                    this.buttonMaximize.Visibility = Visibility.Visible;
                    this.buttonMinimize.Visibility = Visibility.Hidden;

                    var window = Application.Current.MainWindow;

                    window.Height = this.prevHeight;
                    window.Width = this.prevWidth;

                    actualHeight = this.prevHeight;
                    actualWidth = this.prevWidth;
                }

                Application.Current.MainWindow.DragMove();
                this.currentWindowPosition = System.Windows.Forms.Control.MousePosition;
            }
        }

        private void Grid_MouseUp(Object sender, MouseButtonEventArgs e)
        {
            this.headerMouseDown = false;
        }

        /// <summary>
        /// A double-click toggles the state. A visible maximize button means the window is not
        /// manually maximized, so maximize; otherwise restore.
        /// </summary>
        private void Grid_MouseLeftButtonDown(Object sender, MouseButtonEventArgs e)
        {
            this.headerMouseDown = true;

            // deal with Double clicking on the header
            if (e.ClickCount == 2)
            {
                if (Application.Current.MainWindow.WindowState != WindowState.Maximized &&
                    this.buttonMaximize.Visibility == Visibility.Visible)
                {
                    this.Maximize();
                }
                else
                {
                    this.Restore();
                }
            }
        }

        /// <summary>
        /// Screen reports the working area in device pixels, but WPF bounds are in
        /// device-independent units, so each value is divided by the DPI factor. At 150% scaling,
        /// M11 is 1.5, so a 1920x1040 pixel working area becomes 1280x693.33 units.
        /// </summary>
        private void Maximize()
        {
            // Repeating the call would overwrite the saved bounds with the maximized bounds, so
            // restore could no longer return to the earlier size.
            if (this.maximizeOnRestore)
            {
                return;
            }

            this.ignoreMove = true;

            Properties.Settings.Default.IsWindowMaximized = true;
            Properties.Settings.Default.Save();

            this.currentWindowPosition = System.Windows.Forms.Control.MousePosition;

            Window mainWindow = Application.Current.MainWindow;

            var source = PresentationSource.FromVisual(this);
            double dpiFactor = source.CompositionTarget.TransformToDevice.M11;

            // get the current current primary or secondary screen
            WindowInteropHelper wih = new WindowInteropHelper(Application.Current.MainWindow);
            Screen screen = Screen.FromHandle(wih.Handle);
            System.Drawing.Rectangle workingArea = screen.WorkingArea;

            // Current bounds are saved before resizing so Restore can bring them back.
            this.prevHeight = mainWindow.ActualHeight;
            this.prevWidth = mainWindow.ActualWidth;
            this.prevTop = mainWindow.Top;
            this.prevLeft = mainWindow.Left;

            mainWindow.Left = workingArea.Left / dpiFactor;
            mainWindow.Top = workingArea.Top / dpiFactor;
            mainWindow.Height = workingArea.Height / dpiFactor;
            mainWindow.Width = workingArea.Width / dpiFactor;

            this.buttonMaximize.Visibility = Visibility.Hidden;
            this.buttonMinimize.Visibility = Visibility.Visible;
            this.maximizeOnRestore = true;
        }

        /// <summary>
        /// Fits the window to the working area like Maximize, but leaves the prev bounds and
        /// maximizeOnRestore unchanged. Load and screen changes call it to reapply the saved
        /// maximized state.
        /// </summary>
        private void RestoreMaximized()
        {
            this.ignoreMove = true;
            Properties.Settings.Default.IsWindowMaximized = true;
            Properties.Settings.Default.Save();

            Window mainWindow = Application.Current.MainWindow;

            var source = PresentationSource.FromVisual(this);
            double dpiFactor = source.CompositionTarget.TransformToDevice.M11;

            // get the current current primary or secondary screen
            WindowInteropHelper wih = new WindowInteropHelper(Application.Current.MainWindow);
            Screen screen = Screen.FromHandle(wih.Handle);
            System.Drawing.Rectangle workingArea = screen.WorkingArea;

            mainWindow.Left = workingArea.Left / dpiFactor;
            mainWindow.Top = workingArea.Top / dpiFactor;
            mainWindow.Height = workingArea.Height / dpiFactor;
            mainWindow.Width = workingArea.Width / dpiFactor;

            // keep the maximized size, so it is possible to restore back again
            this.actualHeight = mainWindow.Height;
            this.actualWidth = mainWindow.Width;
            this.actualTop = mainWindow.Top;
            this.actualLeft = mainWindow.Left;

            this.buttonMaximize.Visibility = Visibility.Hidden;
            this.buttonMinimize.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Reapplies the prev bounds, syncs the actual bounds to them, swaps the two buttons and
        /// clears the saved maximized flag.
        /// </summary>
        private void Restore()
        {
            this.ignoreMove = true;
            this.maximizeOnRestore = false;

            var window = Application.Current.MainWindow;

            window.Height = this.prevHeight;
            window.Width = this.prevWidth;
            window.Top = this.prevTop;
            window.Left = this.prevLeft;

            this.actualHeight = window.Height;
            this.actualWidth = window.Width;
            this.actualTop = window.Top;
            this.actualLeft = window.Left;

            this.buttonMaximize.Visibility = Visibility.Visible;
            this.buttonMinimize.Visibility = Visibility.Hidden;

            Properties.Settings.Default.IsWindowMaximized = false;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Each Stop call has its own try block, so a failure in one does not block the other or
        /// the shutdown.
        /// </summary>
        private void ExitApplicationAction(CloseWindowRequest message)
        {
            try
            {
                Mvx.IoCProvider.GetSingleton<IProcessManager>().Stop();
            }
            catch { }

            try
            {
                Mvx.IoCProvider.GetSingleton<Core.Managers.IWatchDogManager>()?.Stop(false);
            }
            catch { }

            (Application.Current.MainWindow as MainWindow).ForceClose = false;

            Application.Current.Shutdown();
        }

        private void MvxWpfView_Unloaded(object sender, RoutedEventArgs e)
        {
            // Releases the keyboard hook installed in the constructor.
            this.keybordListener.UnHookKeyboard();
        }

        /// <summary>
        /// With UseShellExecute the help address opens in the default browser; any failure to start
        /// it is ignored.
        /// </summary>
        private void MenuItemUserGuide_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var psi = new ProcessStartInfo("https://docs.vendor.example/online-help/connection-manager/index.htm")
                {
                    UseShellExecute = true
                };
                Process.Start(psi);
            }
            catch { }
        }

        /// <summary>
        /// Saving only after load keeps the initial layout pass from overwriting the stored
        /// navigation width.
        /// </summary>
        private void Master_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.isLoaded)
            {
                Properties.Settings.Default.NavigationWidth = this.Master.ActualWidth;
                Properties.Settings.Default.Save();
            }
        }

        private void MvxWpfView_Loaded(object sender, RoutedEventArgs e)
        {
            // The saved width is applied only once the view has a non-zero size; that also enables
            // saving width changes.
            if (this.ActualWidth > 0 && this.ActualHeight > 0)
            {
                this.isLoaded = true;
                this.MainViewGrid.ColumnDefinitions[0].Width = new GridLength(Properties.Settings.Default.NavigationWidth);
            }
        }

        /// <summary>
        /// Opens the same help page as the menu item and likewise ignores any failure to start it.
        /// </summary>
        private void ButtonHelp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var psi = new ProcessStartInfo("https://docs.vendor.example/online-help/connection-manager/index.htm")
                {
                    UseShellExecute = true
                };
                Process.Start(psi);
            }
            catch { }
        }
    }
}
