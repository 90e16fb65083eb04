/*
 * Code-behind of the main WPF window, which hosts a tab control whose tabs can be dragged between
 * windows. The constructor fetches shared services from the MvvmCross container and registers the
 * window with the drag window manager, which then calls the ITabWindow members during a drag. The
 * tab-specific work is handed to TabWindow helpers, which operate on the header tab control passed
 * in through SetHeaderTabs. The window also removes the standard caption, stores its size in the
 * user settings once resizing settles, keeps keyboard focus on the selected tab's session control,
 * and turns a close request into the main view's exit command.
 */
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.SecretServer.Models;
using Dratanor.ConnectionManager.Wpf.Utills;
using Dratanor.ConnectionManager.Wpf.Models;
using MvvmCross.Plugin.Messenger;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Shell;
using System.Windows.Threading;
using Dratanor.ConnectionManager.Wpf.UserControls;
using Dratanor.ConnectionManager.Wpf.Views;
using MvvmCross.Platforms.Wpf.Views;
using MvvmCross;
using Dratanor.ConnectionManager.Wpf.Messages;
using Newtonsoft.Json;
using System.Security.Policy;
using System.Windows.Interop;
using Microsoft.Extensions.Logging;
using Dratanor.ConnectionManager.Wpf.Managers;
using System.ComponentModel;

namespace Dratanor.ConnectionManager.Wpf
{
    public partial class MainWindow : MvxWindow, ITabWindow
    {
        private IDragWindowManager dragWindowManager;
        private readonly ILogger<MainWindow> log;
        private readonly IMvxMessenger messenger;

        /// <summary>
        /// Set only through SetHeaderTabs; the drag and tab-zone methods use it without a null
        /// check, so that call must come first.
        /// </summary>
        private DragSupportTabControl headerTabs;

        private readonly IAppSettings appSettings;

        public System.Windows.Interop.HwndSource Source { get; private set; }

        public TabControl TabControl => headerTabs;

        public bool IsGroupWindow { get; set; }

        /// <summary>
        /// True from construction, so a close request goes to the main view's exit command unless a
        /// caller clears this first.
        /// </summary>
        public bool ForceClose { get; set; }

        public MainWindow()
        {
            InitializeComponent();
            dragWindowManager = Mvx.IoCProvider.GetSingleton<IDragWindowManager>();
            var loggerFactory = Mvx.IoCProvider.GetSingleton<ILoggerFactory>();
            messenger = Mvx.IoCProvider.GetSingleton<IMvxMessenger>();
            appSettings = Mvx.IoCProvider.GetSingleton<IAppSettings>();
            log = loggerFactory.CreateLogger<MainWindow>();
            Activated += MainWindow_Activated;
            SourceInitialized += MainWindow_SourceInitialized;
            Loaded += MainWindow_Loaded;
            IsGroupWindow = false;
            dragWindowManager.Register(this);
            ForceClose = true;
            SizeChanged += MainWindow_SizeChanged;
            resizeTimer.Tick += ResizeTimer_Tick;
        }

        /// <summary>
        /// Debounce timer: SizeChanged restarts it on every change, so it ticks only 300 ms after
        /// resizing stops.
        /// </summary>
        private DispatcherTimer resizeTimer = new DispatcherTimer() { Interval = new TimeSpan(0, 0, 0, 0, 300), IsEnabled = false };

        private void ResizeTimer_Tick(object sender, EventArgs e)
        {
            // The check reads the application's main window state; while that window is maximized,
            // the timer stays enabled and checks again every 300 ms, so a maximized size is not
            // stored.
            if (Application.Current.MainWindow.WindowState != WindowState.Maximized)
            {
                resizeTimer.IsEnabled = false;
                Properties.Settings.Default.CustomWindowHeight = ActualHeight;
                Properties.Settings.Default.CustomWindowWidth = ActualWidth;
                Properties.Settings.Default.Save();
            }
        }

        private void MainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Zero sizes are skipped, so a window that is not yet laid out does not start the
            // save.
            if (ActualHeight > 0 && ActualWidth > 0)
            {
                resizeTimer.IsEnabled = true;
                // Stop followed by Start resets the interval; setting IsEnabled alone would not
                // restart a countdown that is already running.
                resizeTimer.Stop();
                resizeTimer.Start();
            }
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Replaces the system caption with WindowChrome: no caption area, a 1-pixel glass
            // frame and 4-pixel resize borders, so no part of the window acts as a drag caption by
            // itself.
            WindowStyle = WindowStyle.None;
            var windowChrome = new WindowChrome();
            windowChrome.CaptionHeight = 0;
            windowChrome.GlassFrameThickness = new Thickness(1);
            windowChrome.NonClientFrameEdges = NonClientFrameEdges.None;
            windowChrome.ResizeBorderThickness = new Thickness(4);
            WindowChrome.SetWindowChrome(this, windowChrome);
            // The stored size is applied only when both dimensions are positive and the window was
            // not saved as maximized; for example, a stored width of 0 leaves the XAML size in
            // place.
            if (Properties.Settings.Default.CustomWindowWidth > 0 &&
                Properties.Settings.Default.CustomWindowHeight > 0 &&
                !Properties.Settings.Default.IsWindowMaximized)
            {
                Height = Properties.Settings.Default.CustomWindowHeight;
                Width = Properties.Settings.Default.CustomWindowWidth;
            }
        }

        private void MainWindow_Activated(object sender, EventArgs e)
        {
            log.LogDebug("ActivateMainWidnow: Main window activated");
            FocusTabContentView();
        }

        private void MainWindow_SourceInitialized(object sender, EventArgs e)
        {
            // The HwndSource exists only after SourceInitialized, which is why it is captured
            // here; it is disposed in OnClosed.
            Source = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
        }

        private void HeaderTabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Focus moves only when this window is active and no tab is being detached, so
            // dragging a tab out does not pull focus back.
            if (IsActive && headerTabs != null && !headerTabs.IsDetachingTab)
            {
                FocusTabContentView();
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            if (ForceClose)
            {
                // While ForceClose is set, the close is cancelled and the main view's ExitCommand
                // takes over; if no MainView is found, the window closes normally.
                var mainView = Application.Current.MainWindow.FindChild<MainView>("MainViewWindow");
                if (mainView != null)
                {
                    mainView.ExitCommand();
                    e.Cancel = true;
                }
            }
            base.OnClosing(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            // Cleanup errors are ignored so that base.OnClosed still runs.
            try
            {
                Source?.Dispose();
                dragWindowManager?.Unregister(this);
            }
            catch
            {

            }

            base.OnClosed(e);
        }

        public void SetHeaderTabs(DragSupportTabControl tabControl)
        {
            headerTabs = tabControl ?? throw new ArgumentNullException(nameof(tabControl));
            tabControl.SelectionChanged += HeaderTabs_SelectionChanged;
        }

        public bool IsDraggingOverTabZone(Point mousePosition)
        {
            // The mouse position is in screen coordinates, so it is converted into the tab strip's
            // own coordinates and tested against the strip's bounds; a point 10 pixels left of the
            // panel gives a negative X and returns false.
            var tabPanel = headerTabs.FindVisualChild<TabPanel>();

            if (tabPanel != null)
            {
                var panelMousePos = tabPanel.PointFromScreen(mousePosition);

                var rect = new Rect(0, 0, tabPanel.ActualWidth, tabPanel.ActualHeight);

                return rect.Contains(panelMousePos);
            }

            return false;
        }

        public bool ProcessDraggingOver(Point mousePosition)
        {
            return TabWindow.ProcessDraggingOver(headerTabs, mousePosition);
        }

        public bool ProcessDroppingOn(ITabWindow window, Point mousePosition)
        {
            return TabWindow.ProcessDroppingOn(headerTabs, window, mousePosition, true);
        }

        public void ProcessDroppingOver(Point mousePosition)
        {
            TabWindow.ProcessDroppingOver(headerTabs, mousePosition);
        }

        public void ProcessDroppingAfter()
        {
            FocusTabContentView();
        }

        public void OnDraggingEnded(bool dropped, Point mousePosition)
        {

        }

        private void FocusTabContentView()
        {
            // Takes the session view from the selected tab's content and focuses its session
            // control; nothing happens when there is no tab control, no selected tab, or content
            // of another type.
            var sessionView = (headerTabs?.SelectedItem as TabItem)?.Content as IMvxSessionView;
            sessionView?.FocusSessionControl();
        }
    }
}
