using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Dratanor.ConnectionManager.Wpf.UserControls
{
    /// <summary>How a tab control shows a dragged tab over it (DragSupportTabControl.DragEffect).</summary>
    public enum TabHeaderEffects
    {
        None,
        DragArea,
        DropArea
    }

    /// <summary>Where a dragged tab goes relative to a tab header (TabHeaderControl.DropEffect).</summary>
    public enum TabHeaderDropEffects
    {
        None,
        DropBefore,
        DropAfter
    }

    /// <summary>
    /// The session tab control of the main window and the tab windows. A session tab dragged away from the tab headers
    /// is detached into a new TabWindow that follows the mouse; DragEffect shows whether a tab is dragged over it.
    /// </summary>
    public class DragSupportTabControl : TabControl
    {
        public static readonly DependencyProperty DragEffectProperty =
            DependencyProperty.Register(nameof(DragEffect), typeof(TabHeaderEffects), typeof(DragSupportTabControl));

        private const double DetachDistance = 30;

        private TabItem draggedTab;
        private Point dragStart;

        public TabHeaderEffects DragEffect
        {
            get => (TabHeaderEffects)GetValue(DragEffectProperty);
            set => SetValue(DragEffectProperty, value);
        }

        /// <summary>True while a tab is being moved out into its own window.</summary>
        public bool IsDetachingTab { get; private set; }

        /// <summary>The panel of the tab headers.</summary>
        public Panel HeaderPanel => GetTemplateChild("HeaderPanel") as Panel ?? FindTabPanel(this);

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            draggedTab = FindParent<TabItem>(e.OriginalSource as DependencyObject);
            dragStart = e.GetPosition(this);
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
            draggedTab = null;
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
            if (draggedTab == null || e.LeftButton != MouseButtonState.Pressed || HeaderPanel == null)
                return;

            var position = e.GetPosition(HeaderPanel);
            var outside = position.Y < -DetachDistance || position.Y > HeaderPanel.ActualHeight + DetachDistance;
            if (outside && CanDetach(draggedTab))
                Detach(draggedTab, PointToScreen(e.GetPosition(this)));
        }

        private bool CanDetach(TabItem tab)
        {
            return tab.Content is IMvxSessionView && (Items.Count > 1 || !(Window.GetWindow(this) is TabWindow));
        }

        private void Detach(TabItem tab, Point screenPosition)
        {
            draggedTab = null;
            var owner = Window.GetWindow(this);
            IsDetachingTab = true;
            try
            {
                var window = TabWindow.CreateTabWindow(screenPosition.X - dragStart.X, screenPosition.Y - dragStart.Y,
                    owner?.ActualWidth ?? ActualWidth, owner?.ActualHeight ?? ActualHeight, tab);
                Items.Remove(tab);
                window.Show(true);
            }
            finally
            {
                IsDetachingTab = false;
            }
        }

        private static T FindParent<T>(DependencyObject element) where T : DependencyObject
        {
            while (element != null && !(element is T))
                element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            return element as T;
        }

        private static Panel FindTabPanel(DependencyObject parent)
        {
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is TabPanel panel)
                    return panel;
                var found = FindTabPanel(child);
                if (found != null)
                    return found;
            }

            return null;
        }
    }
}
