/*
 * A borderless WPF window hosts session tabs and lets tabs be torn off into their own windows and
 * dropped back onto another window's tab strip. Window movement is tracked two ways: a Win32
 * message hook sees the system move loop start and end, and a 50 ms polling timer reads the global
 * mouse state. While IsMoving is set, positions go to the shared IDragWindowManager, and the
 * public dragging and dropping methods mark and perform tab insertion from screen mouse positions.
 * Closing happens in two phases: the first close request is cancelled and confirmed
 * asynchronously, then the tabs' sessions are closed, forceClose is cleared and Close runs again.
 * The title follows the first tab's view model, and a debounce timer resizes session controls once
 * the tab area stops changing size.
 */
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.Core.ViewModels;
using Dratanor.ConnectionManager.Core.ViewModels.Sessions;
using Dratanor.ConnectionManager.Wpf.Managers;
using Dratanor.ConnectionManager.Wpf.Models;
using Dratanor.ConnectionManager.Wpf.Utills;
using Dratanor.ConnectionManager.Wpf.Views.Sessions;
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.Platforms.Wpf.Views;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Shell;

namespace Dratanor.ConnectionManager.Wpf.UserControls
{
    /// <summary>
    /// Interaction logic for TabWindow.xaml
    /// </summary>
    public partial class TabWindow : Window, ITabWindow
    {
        /// <summary>
        /// Resize border width used by the WindowChrome; LocationChanged adds it twice, once per
        /// side, to the maximum size, so a maximized window can cover the working area plus its
        /// borders.
        /// </summary>
        private const int ChromeBorderThickness = 4;
        /// <summary>
        /// Resolved as a singleton; this window registers with it in the constructor and
        /// unregisters in OnClosed.
        /// </summary>
        private IDragWindowManager dragWindowManager;
        private readonly ISessionManager sessionManager;
        private readonly ISecretGroupManager secretGroupManager;
        /// <summary>
        /// Runs from construction until OnClosed for the whole life of the window, but its tick
        /// does nothing unless IsMoving is set.
        /// </summary>
        private readonly System.Windows.Threading.DispatcherTimer dragMovingTimer;
        /// <summary>
        /// True means the next close request must be confirmed. It is set to false just before a
        /// programmatic Close so that the second OnClosing pass skips the dialog.
        /// </summary>
        private bool forceClose = true;
        /// <summary>
        /// Debounce timer: each SizeChanged restarts it, and it ticks once 300 ms after the last
        /// change, then disables itself.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer resizeTimer = new System.Windows.Threading.DispatcherTimer
        {
            Interval = new TimeSpan(0, 0, 0, 0, 300),
            IsEnabled = false
        };
        protected readonly IMvxNavigationService navigationService;
        protected readonly ILocalization localization;

        #region Public properties

        public HwndSource Source { get; set; }
        /// <summary>
        /// Set on WM_ENTERSIZEMOVE and by DragMoveTab. Cleared on WM_EXITSIZEMOVE, when the polling
        /// timer sees the left button released, and in the final OnClosing pass.
        /// </summary>
        public bool IsMoving { get; set; }
        public TabControl TabControl => headerTabs;
        public ItemCollection TabItems => headerTabs.Items;

        /// <summary>
        /// When true, ProcessDroppingOn accepts only windows whose tabs all hold SSH session view
        /// models, and adds those sessions to the group shown in this window's first tab.
        /// </summary>
        public bool IsGroupWindow { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Services come from the MvvmCross IoC container, so it must be set up before any
        /// TabWindow is constructed.
        /// </summary>
        public TabWindow()
        {
            InitializeComponent();

            dragWindowManager = Mvx.IoCProvider.GetSingleton<IDragWindowManager>();
            sessionManager = Mvx.IoCProvider.GetSingleton<ISessionManager>();
            secretGroupManager = Mvx.IoCProvider.GetSingleton<ISecretGroupManager>();
            navigationService = Mvx.IoCProvider.GetSingleton<IMvxNavigationService>();
            localization = Mvx.IoCProvider.GetSingleton<ILocalization>();

            // Start with the primary screen's maximized size; LocationChanged later recomputes it
            // for the screen under the window's top-left corner.
            MaxHeight = SystemParameters.MaximizedPrimaryScreenHeight;
            MaxWidth = SystemParameters.MaximizedPrimaryScreenWidth;

            Activated += TabWindow_Activated;
            LocationChanged += TabWindow_LocationChanged;
            StateChanged += TabWindow_StateChanged;
            SourceInitialized += TabWindow_SourceInitialized;
            Loaded += TabWindow_Loaded;

            dragMovingTimer = new System.Windows.Threading.DispatcherTimer();
            dragMovingTimer.Interval = TimeSpan.FromMilliseconds(50);
            dragMovingTimer.Tick += TabWindow_MovingTimer;
            dragMovingTimer.Start();

            resizeTimer.Tick += _resizeTimer_Tick;

            // When the items view's current item is about to change, the tab that is still
            // SelectedItem is told through WillDeselect.
            headerTabs.Items.CurrentChanging += Items_CurrentChanging;

            // Paired with Unregister in OnClosed.
            dragWindowManager.Register(this);
        }

        private void Items_CurrentChanging(object sender, CurrentChangingEventArgs e)
        {
            // Each step of TabItem, then content, then DataContext is null-checked, so a tab
            // without a tab view model is simply skipped.
            var isGroupView = (((headerTabs.SelectedItem as TabItem)?.Content as FrameworkElement)?.DataContext as ITabViewModel);
            if (isGroupView != null)
            {
                isGroupView.WillDeselect();
            }
        }

        #endregion

        #region Window events handlers

        private void TabWindow_Loaded(object sender, RoutedEventArgs e)
        {
            //Need for hidding on showing window 
            WindowStyle = WindowStyle.None;

            // CaptionHeight 0 leaves no system caption, so window dragging comes from
            // GridHeader_MouseLeftButtonDown; the resize border keeps 4-unit grab edges.
            WindowChrome windowChrome = new WindowChrome();
            windowChrome.CaptionHeight = 0;
            windowChrome.GlassFrameThickness = new Thickness(1);
            windowChrome.NonClientFrameEdges = NonClientFrameEdges.None;
            windowChrome.ResizeBorderThickness = new Thickness(ChromeBorderThickness);
            WindowChrome.SetWindowChrome(this, windowChrome);

            Activate();
            // A window shown with Show(true) is a torn-off tab; DragMoveTab puts it under the
            // cursor and starts a system move so the drag continues without a new click.
            if (draggedOnLoad) { DragMoveTab(); }
        }

        private void TabWindow_SourceInitialized(object sender, EventArgs e)
        {
            // The HWND exists only after SourceInitialized, so the hook that watches move start
            // and end is attached here.
            Source = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
            Source.AddHook(WndProc);
        }

        private void TabWindow_Activated(object sender, System.EventArgs e)
        {
            // Focus is not pushed into the session control while the window is being dragged or is
            // still a torn-off tab in flight.
            if (!draggedOnLoad && !IsMoving) { FocusTabContentView(); }
        }

        private void TabWindow_StateChanged(object sender, EventArgs e)
        {
            // The maximize button shows only in Normal state, and the restore button
            // (buttonMinimize, which sets Normal) only when Maximized; both are hidden while
            // minimized.
            buttonMaximize.Visibility = (WindowState == WindowState.Normal ? Visibility.Visible : Visibility.Hidden);
            buttonMinimize.Visibility = (WindowState == WindowState.Maximized ? Visibility.Visible : Visibility.Hidden);
        }

        private void TabWindow_MovingTimer(object sender, System.EventArgs e)
        {
            if (IsMoving)
            {
                // Windows Forms gives the global button state and the cursor in screen pixels, so
                // this works even though WPF input is captured by the move loop.
                var mouseButtonsState = System.Windows.Forms.Control.MouseButtons;
                var mousePoint = System.Windows.Forms.Control.MousePosition;
                if ((mouseButtonsState & System.Windows.Forms.MouseButtons.Left) != 0) //mouse button still is down
                {
                    dragWindowManager.DragMoving(this, new System.Windows.Point(mousePoint.X, mousePoint.Y));
                }
                else
                {
                    // Button released: end the move and report a drop at the release point.
                    IsMoving = false;
                    dragWindowManager.DragDrop(this, new System.Windows.Point(mousePoint.X, mousePoint.Y));
                }
            }
        }

        private void TabWindow_LocationChanged(object sender, EventArgs e)
        {
            // The screen is chosen by the window's top-left corner. For example, a working area of
            // 1920x1040 gives MaxWidth 1928 and MaxHeight 1048.
            var screen = System.Windows.Forms.Screen.FromPoint(new System.Drawing.Point((int)Left, (int)Top));
            this.MaxHeight = screen.WorkingArea.Height + ChromeBorderThickness * 2;
            this.MaxWidth = screen.WorkingArea.Width + ChromeBorderThickness * 2;
        }

        /// <summary>
        /// Set by Show(dragged). While true, Activated does not focus content. It is cleared by
        /// OnDraggingEnded when the drag ended without a drop.
        /// </summary>
        private bool draggedOnLoad = false;

        /// <summary>
        /// Async void override: e.Cancel is set before the first await, because the caller reads it
        /// as soon as the method returns at that await. A window with no tabs, or one closing a
        /// second time with forceClose false, skips confirmation. A declined dialog leaves the
        /// window open and forceClose still true.
        /// </summary>
        protected override async void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            if (forceClose)
            {
                if (headerTabs?.Items?.Count > 0)
                {
                    e.Cancel = true;
                    base.OnClosing(e);
                    bool isResult = await ConfirmCloseWindow();

                    if (isResult)
                    {
                        TryCloseTabs();
                        forceClose = false;
                        // Close is queued on the dispatcher instead of being called inside this
                        // continuation; with forceClose now false, that pass reaches the drag
                        // cleanup below.
                        Dispatcher.BeginInvoke(new Action(Close));
                    }
                    return;
                }
            }

            var mousePoint = System.Windows.Forms.Control.MousePosition;
            IsMoving = false;
            // The drag manager is told to cancel, so a window that closes mid-drag is not left as
            // the moving one.
            dragWindowManager.DragCancel(this, new System.Windows.Point(mousePoint.X, mousePoint.Y));
            base.OnClosing(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            // Source was set in SourceInitialized; the hook is removed before the source is
            // disposed, and the polling timer is stopped so it no longer ticks.
            Source.RemoveHook(WndProc);
            Source.Dispose();
            dragMovingTimer.Stop();
            dragWindowManager.Unregister(this);
            base.OnClosed(e);
        }

        #endregion

        #region Window controls events handlers

        /// <summary>
        /// The title follows the first tab (index 0), not the selected one, whenever its content is
        /// an MvxWpfView with an ITabViewModel. Otherwise it falls back to the selected tab's
        /// non-blank session text. When no tabs remain, the window closes itself.
        /// </summary>
        private void HeaderTabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var item = (headerTabs.SelectedItem as TabItem);
            MvxWpfView outPutTabItem;
            ITabViewModel selectedTabViewModel;
            ITabViewModel removedTabViewModel;
            bool titleUpdated = false;
         
            if (headerTabs.Items.Count > 0)
            {
                outPutTabItem = (headerTabs.Items[0] as TabItem).Content as MvxWpfView;
                if (outPutTabItem != null)
                {
                    selectedTabViewModel = (outPutTabItem).DataContext as ITabViewModel;
                    if (selectedTabViewModel != null)
                    {
                        Title = selectedTabViewModel.Text;
                        tbHeader.Text = Title;
                        // An SshGroupView can change its title later; removing the handler before
                        // adding it keeps exactly one subscription however often selection
                        // changes.
                        if (outPutTabItem is SshGroupView)
                        {
                            ((SshGroupView)outPutTabItem).OnTitleChanhed -= TitleChangedHandler;
                            ((SshGroupView)outPutTabItem).OnTitleChanhed += TitleChangedHandler;
                        }
                        titleUpdated = true;
                    }
                }
            }

            if (!titleUpdated)
            {
                var sessionInterface = item?.Content as MvxWpfView;
                if (sessionInterface != null)
                {
                    // A blank session text leaves the previous title in place.
                    if (!string.IsNullOrWhiteSpace((sessionInterface.DataContext as ISessionViewModel)?.Text))
                    {
                        Title = (sessionInterface.DataContext as ISessionViewModel)?.Text;
                        tbHeader.Text = Title;
                    }
                }
                else if (headerTabs.Items.Count == 0)
                {
                    // The removal of the last tab ends here; OnClosing sees zero items and closes
                    // without asking.
                    Close();
                }
            }

            // Focus is not moved while the tab control is detaching a tab during a drag-out.
            if (this.IsActive && !headerTabs.IsDetachingTab)
                FocusTabContentView();

            // OfType<TabItem> ignores non-tab entries in the event arguments. Only the first added
            // tab is flagged selected and the first removed tab unselected.
            item = e.AddedItems?.OfType<TabItem>().FirstOrDefault();
            selectedTabViewModel = ((item?.Content as FrameworkElement)?.DataContext as ITabViewModel);
            if (selectedTabViewModel != null)
            {
                selectedTabViewModel.Selected = true;
            }

            item = e.RemovedItems?.OfType<TabItem>().FirstOrDefault();
            removedTabViewModel = ((item?.Content as FrameworkElement)?.DataContext as ITabViewModel);
            if (removedTabViewModel != null)
            {
                removedTabViewModel.Selected = false;
            }
        }
        /// <summary>
        /// The sender is not compared with the first tab; the title changes only while the first
        /// tab's content is an MvxWpfView bound to an ITabViewModel.
        /// </summary>
        private void TitleChangedHandler(object sender, string name)
        {
            if (headerTabs.Items.Count > 0)
            {
                var outPutTabItem = (headerTabs.Items[0] as TabItem).Content as MvxWpfView;
                if (outPutTabItem != null)
                {
                    if (outPutTabItem.DataContext is ITabViewModel)
                    {
                        Title = name;
                        tbHeader.Text = name;
                    }
                }
            }
        }

        /// <summary>
        /// Turns the vertical wheel into horizontal scrolling of the tab strip: a Delta of +120
        /// moves the offset 120 units left. Marking it Handled keeps parents from scrolling too.
        /// </summary>
        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer _scrollViewer = (ScrollViewer)sender;
            _scrollViewer.ScrollToHorizontalOffset(_scrollViewer.HorizontalOffset - e.Delta);
            e.Handled = true;
        }

        private void PART_LineLeftButton_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Walks up the visual tree from the arrow button to its ScrollViewer; if none is
            // found, nothing happens.
            ScrollViewer scrollViewer = WpfUtils.VisualUpwardSearch<ScrollViewer>(sender as DependencyObject);
            if (scrollViewer != null)
            {
                scrollViewer.ScrollToLeftEnd();
            }
        }

        private void PART_LineRightButton_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ScrollViewer scrollViewer = WpfUtils.VisualUpwardSearch<ScrollViewer>(sender as DependencyObject);
            if (scrollViewer != null)
            {
                scrollViewer.ScrollToRightEnd();
            }
        }

        /// <summary>
        /// A single click starts DragMove, which runs the system move loop and so drives WndProc's
        /// move tracking. A double click toggles Normal and Maximized, and a Minimized window is
        /// left as it is.
        /// </summary>
        private void GridHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                WindowState = (WindowState == WindowState.Normal ? WindowState.Maximized : (WindowState == WindowState.Maximized ? WindowState.Normal : WindowState));
            }
            else if (e.ClickCount == 1)
            {
                DragMove();
            }
        }

        private void ButtonHide_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void ButtonMaximize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Maximized;
        }

        private void ButtonMinimize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Normal;
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            // Uses the same confirm-then-close path as OnClosing, but clears forceClose itself so
            // the following Close does not ask again.
            TryCloseWindow();
        }

        #endregion

        #region Static methods

        /// <summary>
        /// Moves the view into a new TabItem with a fresh TabHeaderControl that shares the old
        /// header's DataContext. The old item's Content is cleared first, because a WPF element can
        /// have only one logical parent. It throws on null content, and content that is not an
        /// MvxWpfView is not carried over.
        /// </summary>
        public static TabItem CreateTabItem(TabItem tabItem)
        {
            if (tabItem.Content == null)
            {
                throw new Exception("TabItem with empty content");
            }

            TabItem newTabItem = new TabItem();
            TabHeaderControl newTabHeader = new TabHeaderControl();

            newTabItem.DataContext = tabItem.DataContext;
            newTabHeader.DataContext = (tabItem.Header as UserControl)?.DataContext;
            newTabItem.Header = newTabHeader;
            newTabItem.Tag = tabItem.Tag;

            var content = tabItem.Content as MvxWpfView;
            if (content != null)
            {
                tabItem.Content = null;
                newTabItem.Content = content;
            }

            return newTabItem;
        }

        /// <summary>
        /// The collection initializer fills headerTabs, which InitializeComponent has already
        /// created in the constructor. With isCenterPlacement, CenterScreen decides the start
        /// position. The window is returned unshown.
        /// </summary>
        public static TabWindow CreateTabWindow(double left, double top, double width, double height, TabItem tabItem, bool isCenterPlacement = false, bool isGroupWindow = false)
        {
            TabWindow window = new TabWindow()
            {
                headerTabs = { Items = { CreateTabItem(tabItem) } },
                Left = left,
                Top = top,
                Width = width,
                Height = height,
                WindowStartupLocation = (isCenterPlacement ? WindowStartupLocation.CenterScreen : WindowStartupLocation.Manual),
                IsGroupWindow = isGroupWindow
            };

            return window;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// draggedOnLoad must be set before base.Show, because Loaded and Activated read it.
        /// </summary>
        public void Show(bool dragged)
        {
            draggedOnLoad = dragged;
            base.Show();
        }

        public bool IsDraggingOverTabZone(Point mousePosition)
        {
            // Converts the screen point into header panel coordinates and tests it against the
            // panel's rendered size.
            var relativePosition = headerTabs.HeaderPanel.PointFromScreen(mousePosition);
            Rect tabHeaderBounds = new Rect(0, 0, headerTabs.HeaderPanel.ActualWidth, headerTabs.HeaderPanel.ActualHeight);
            bool isDragginOver = tabHeaderBounds.Contains(relativePosition);
            return isDragginOver;
        }

        public bool ProcessDraggingOver(Point mousePosition)
        {
            return ProcessDraggingOver(headerTabs, mousePosition);
        }

        /// <summary>
        /// Marks where a dragged window would land. The tab control shows DragArea, or DropArea
        /// when the pointer is over the header panel. A session tab under the pointer gets
        /// DropBefore; if no earlier tab matched, the last tab gets DropAfter. For example, with
        /// three tabs and the pointer on the second, the second is DropBefore and the third None;
        /// on empty strip space, the third is DropAfter. Outside the panel, all marks are cleared
        /// and it returns false.
        /// </summary>
        public static bool ProcessDraggingOver(DragSupportTabControl tabControl, Point mousePosition)
        {
            if (tabControl == null)
            {
                throw new ArgumentNullException("tabControl");
            }

            tabControl.DragEffect = TabHeaderEffects.DragArea;
            TabPanel headerPanel = WpfUtils.FindVisualChild<TabPanel>(tabControl);

            if (headerPanel != null)
            {
                var relativePosition = headerPanel.PointFromScreen(mousePosition);
                Rect tabHeaderBounds = new Rect(0, 0, headerPanel.ActualWidth, headerPanel.ActualHeight);
                if (tabHeaderBounds.Contains(relativePosition))
                {
                    tabControl.DragEffect = TabHeaderEffects.DropArea;
                    bool foundDock = false;
                    for (int index = 0; index < tabControl.Items.Count; index++)
                    {
                        TabItem tmpItem = tabControl.Items[index] as TabItem;
                        var viewItem = tmpItem.Content as MvxWpfView;
                        TabHeaderControl viewHeader = tmpItem?.Header as TabHeaderControl;
                        if (tmpItem != null && viewItem != null && viewHeader != null)
                        {
                            var headerPosition = headerPanel.TranslatePoint(relativePosition, viewHeader);
                            // The hit zone excludes the header's right border area, so the pointer
                            // over that edge does not count as before this tab.
                            tabHeaderBounds = GetTabZoneBounds(viewHeader);
                            if (tabHeaderBounds.Contains(headerPosition) && (viewItem.DataContext as ISessionViewModel) != null)
                            {
                                foundDock = true;
                                viewHeader.DropEffect = TabHeaderDropEffects.DropBefore;
                            }
                            else
                            {
                                viewHeader.DropEffect = TabHeaderDropEffects.None;
                            }

                            // If the last tab itself matched, foundDock is already true, and it
                            // keeps DropBefore.
                            if (index == tabControl.Items.Count - 1 && !foundDock)
                            {
                                viewHeader.DropEffect = TabHeaderDropEffects.DropAfter;
                            }
                        }
                    }
                    return true;
                }
                else
                {
                    ProcessDroppingOver(tabControl, mousePosition);
                }
            }

            return false;
        }

        /// <summary>
        /// A group window accepts only tabs that all hold SSH session view models; an empty tab
        /// list passes All. Each session is added to the group of this window's first tab before
        /// the tabs move, and moved tabs are not selected. Anything else is refused with no change.
        /// </summary>
        public bool ProcessDroppingOn(ITabWindow window, Point mousePosition)
        {
            if (this.IsGroupWindow)
            {
                var groupViewTabs = window.TabControl.Items.OfType<TabItem>().ToList();
                if (groupViewTabs.All(i => ((i.Content) as MvxWpfView)?.DataContext is ISshSessionViewModel))
                {
                    var hostGroupView = (((headerTabs.Items[0] as TabItem)?.Content) as MvxWpfView)?.DataContext as ISecretGroupViewModel;
                    groupViewTabs.ForEach((i) =>
                    {
                        secretGroupManager.AddSessionToGroup(hostGroupView?.Group?.Id, (((i.Content) as MvxWpfView)?.DataContext as ISessionViewModel)?.SessionId);
                    });
                    return ProcessDroppingOn(headerTabs, window, mousePosition, false);
                }
                return false;
            }
            return ProcessDroppingOn(headerTabs, window, mousePosition);
        }

        /// <summary>
        /// Relies on the DropEffect marks left by ProcessDraggingOver: the first marked tab sets
        /// the insert position, then the dragged window is hidden, its tabs are moved in order, and
        /// it is closed. It returns true whenever the pointer is inside the header panel, even if
        /// no tab was marked and nothing moved.
        /// </summary>
        public static bool ProcessDroppingOn(DragSupportTabControl tabControl, ITabWindow window, Point mousePosition,bool selectNewTab=true)
        {
            if (tabControl == null)
            {
                throw new ArgumentNullException("tabControl");
            }

            if (window == null)
            {
                throw new ArgumentNullException("window");
            }

            TabWindow tabWindow = window as TabWindow;

            tabControl.DragEffect = TabHeaderEffects.None;
            TabPanel headerPanel = WpfUtils.FindVisualChild<TabPanel>(tabControl);
            if (headerPanel != null && tabWindow != null)
            {
                var relativePosition = headerPanel.PointFromScreen(mousePosition);
                Rect tabHeaderBounds = new Rect(0, 0, headerPanel.ActualWidth, headerPanel.ActualHeight);
                if (tabHeaderBounds.Contains(relativePosition))
                {
                    for (int index = 0; index < tabControl.Items.Count; index++)
                    {
                        TabItem tmpItem = tabControl.Items[index] as TabItem;
                        var viewHeader = tmpItem?.Header as TabHeaderControl;
                        var dropEffect = viewHeader?.DropEffect ?? TabHeaderDropEffects.None;

                        if (tmpItem != null && tmpItem.Content != null && viewHeader != null && dropEffect != TabHeaderDropEffects.None)
                        {
                            tabWindow.Hide();

                            viewHeader.DropEffect = TabHeaderDropEffects.None;
                            // DropAfter shifts the position by one. For example, a DropAfter mark
                            // on index 2 with two incoming tabs inserts them at 3 and 4.
                            index += (dropEffect == TabHeaderDropEffects.DropBefore ? 0 : 1);

                            for (int i = 0; i < tabWindow.headerTabs.Items.Count; i++)
                            {
                                TabItem tabItem = tabWindow.headerTabs.Items[i] as TabItem;

                                if (tabItem != null)
                                {
                                    tmpItem = CreateTabItem(tabItem);
                                    tabControl.Items.Insert(index + i, tmpItem);
                                    // With selectNewTab, each moved tab keeps the selection state
                                    // it had in its old window.
                                    tmpItem.IsSelected = selectNewTab ? tabItem.IsSelected:false;
                                }
                            }

                            tabWindow.UpdateLayout();
                            tabWindow.Close();

                            break;
                        }
                    }
                    return true;
                }
            }

            return false;
        }

        public void ProcessDroppingOver(Point mousePosition)
        {
            ProcessDroppingOver(headerTabs, mousePosition);
        }

        /// <summary>
        /// Clears every tab's drop mark; used when the pointer leaves the header panel.
        /// </summary>
        public static void ProcessDroppingOver(DragSupportTabControl tabControl, Point mousePosition)
        {
            if (tabControl == null)
            {
                throw new ArgumentNullException("tabControl");
            }

            foreach (TabItem viewItem in tabControl.Items)
            {
                TabHeaderControl viewHeader = viewItem?.Header as TabHeaderControl;
                if (viewHeader != null)
                {
                    viewHeader.DropEffect = TabHeaderDropEffects.None;
                }
            }
        }

        /// <summary>
        /// Returns keyboard focus to the selected session view.
        /// </summary>
        public void ProcessDroppingAfter()
        {
            FocusTabContentView();
        }

        /// <summary>
        /// A torn-off window that was not dropped anywhere becomes an ordinary window: the flag is
        /// cleared so Activated focuses content again, and content is focused now.
        /// </summary>
        public void OnDraggingEnded(bool dropped, Point mousePosition)
        {
            if (draggedOnLoad && !dropped)
            {
                draggedOnLoad = false;
                FocusTabContentView();
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// WM_ENTERSIZEMOVE and WM_EXITSIZEMOVE bracket the system move or size loop, including one
        /// started by DragMove or by the caption press that DragMoveTab posts. Leaving handled
        /// false lets default processing continue.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == NativeMethods.WM_ENTERSIZEMOVE)
            {
                IsMoving = true;
            }
            else if (msg == NativeMethods.WM_EXITSIZEMOVE)
            {
                IsMoving = false;
                var mousePoint = System.Windows.Forms.Control.MousePosition;
                dragWindowManager.DragDrop(this, new System.Windows.Point(mousePoint.X, mousePoint.Y));
            }

            handled = false;
            return IntPtr.Zero;
        }

        /// <summary>
        /// Places the window so that the centre of its first tab lies under the cursor, then posts
        /// a caption button-down so Windows starts a move as if the caption were pressed.
        /// </summary>
        private void DragMoveTab()
        {
            var item = headerTabs.Items.OfType<TabItem>().FirstOrDefault();
            if (item != null)
            {
                var source = PresentationSource.FromVisual(this);
                var m = source.CompositionTarget;
                var mousePoint = System.Windows.Forms.Control.MousePosition;

                // The mouse position is in physical pixels, and dividing by the DPI scale gives
                // device-independent units. For example, at scale 1.5 with the mouse at (900,300)
                // and the tab centre at (60,15), Left is 600-60=540 and Top is 200-15=185.
                var relativePoint = item.TranslatePoint(new Point(item.ActualWidth * 0.5, item.ActualHeight * 0.5), this);
                relativePoint.X = mousePoint.X / m.TransformToDevice.M11 - relativePoint.X;
                relativePoint.Y = mousePoint.Y / m.TransformToDevice.M22 - relativePoint.Y;

                Left = relativePoint.X;
                Top = relativePoint.Y;

                System.Windows.Input.Mouse.SetCursor(System.Windows.Input.Cursors.Arrow);
                IsMoving = true;

                // Packs the computed window position into lParam for the posted message.
                var tempLParam = new IntPtr(WinapiUtils.User32.MAKELPARAM((int)relativePoint.X, (int)relativePoint.Y));
                WinapiUtils.User32.PostMessage(Source.Handle,
                                               NativeMethods.WM_NCLBUTTONDOWN,
                                               new IntPtr(NativeMethods.HT_CAPTION),
                                               tempLParam);
            }
        }

        /// <summary>
        /// The header's bounds, narrowed by the right border element's width and horizontal
        /// margins. For example, a 150-wide header with an 8-wide border and 2+2 margins gives a
        /// 138-wide zone.
        /// </summary>
        private static Rect GetTabZoneBounds(TabHeaderControl tabHeader)
        {
            var bounds = new Rect(0, 0, tabHeader.ActualWidth, tabHeader.ActualHeight);
            bounds.Width -= (tabHeader.shift_rightBorder.ActualWidth + tabHeader.shift_rightBorder.Margin.Left + tabHeader.shift_rightBorder.Margin.Right);
            return bounds;
        }

        private void FocusTabContentView()
        {
            // Only views implementing IMvxSessionView receive focus; other content is left alone.
            var tabItem = headerTabs.SelectedItem as TabItem;
            var view = tabItem?.Content as IMvxSessionView;
            if (view != null) { view.FocusSessionControl(); }
        }

        private async Task<bool> ConfirmCloseWindow()
        {
            bool isResult = false;
            // Ask only when some tab holds a session view model; otherwise closing is allowed at
            // once. The dialog's response is cast to bool.
            var tabViewModels = headerTabs.Items.OfType<TabItem>().ToList().Select(t => WpfUtils.GetTabViewModel(t)).ToList();
            if (tabViewModels.OfType<ISessionViewModel>().Any())
            {
                // Any SecretServerExternalAppSessionViewModel switches to the close-all message
                // key; the dialog Tag comes from the first tab's view model.
                var IsBatchExecution = tabViewModels.OfType<SecretServerExternalAppSessionViewModel>().Any();
                var tag = tabViewModels.FirstOrDefault().Tag;
                var confirmViewModel = new ConfirmationRequest(IsBatchExecution ? "close_all_message" : "close_connections_message", null, null, null) { Tag = tag };
                isResult = (bool)await navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(confirmViewModel);
            }
            else
            {
                isResult = true;
            }

            return isResult;
        }

        /// <summary>
        /// Async void, so callers do not wait: Close runs right after, while sessions may still be
        /// closing. The list is a snapshot taken before any await.
        /// </summary>
        private async void TryCloseTabs()
        {
            var tabItems = headerTabs.Items.OfType<TabItem>().ToList();
            foreach (var tabItem in tabItems)
            {
                // Each tab has its own try, and exceptions are swallowed so that one failing tab
                // does not stop the rest from closing. Session view models are checked before
                // groups, and any other tab view model gets a plain Close.
                try
                {
                    var tab = WpfUtils.GetTabViewModel(tabItem);
                    if (tab is ISessionViewModel sessionViewModel)
                    {
                        await sessionManager.CloseSession(sessionViewModel.SessionId);
                    }
                    else if (tab is ISecretGroupViewModel secretGroupView)
                    {
                        await secretGroupManager.CloseGroup(secretGroupView.Group.Id);
                    }
                    else if (tab != null)
                    {
                        tab.Close();
                    }

                    // Drops the title subscription added in HeaderTabs_SelectionChanged.
                    var content = tabItem.Content as SshGroupView;
                    if (content != null)
                    {
                        content.OnTitleChanhed -= TitleChangedHandler;
                    }
                }
                catch { }
            }
        }

        private async void TryCloseWindow()
        {
            if (await ConfirmCloseWindow())
            {
                TryCloseTabs();
                forceClose = false;
                Close();
            }
        }

        /// <summary>
        /// Stop followed by Start restarts the 300 ms countdown, so a burst of size changes leads
        /// to a single tick after the last one.
        /// </summary>
        private void headerTabs_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            resizeTimer.IsEnabled = true;
            resizeTimer.Stop();
            resizeTimer.Start();
        }

        /// <summary>
        /// Runs once per burst. Only SshSessionView and SecretServerSshSessionView resize their
        /// session controls, measured against the tab control.
        /// </summary>
        private void _resizeTimer_Tick(object sender, EventArgs e)
        {
            resizeTimer.IsEnabled = false;
            foreach (TabItem item in headerTabs.Items)
            {
                var view = item.Content as MvxWpfView;
                if (view != null)
                {
                    (view as SshSessionView)?.UpdateSizeSessionControl(headerTabs);
                    (view as SecretServerSshSessionView)?.UpdateSizeSessionControl(headerTabs);
                }
            }
        }

        #endregion
    }
}
