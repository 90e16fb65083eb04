using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Dratanor.ConnectionManager.Core.ViewModels;

namespace Dratanor.ConnectionManager.Wpf.Utills
{
    /// <summary>Searches of the WPF visual tree used by the views (FindChild and FindVisualChild also as extensions).</summary>
    public static class WpfUtils
    {
        /// <summary>The first descendant of type T with the given name.</summary>
        public static T FindChild<T>(this DependencyObject parent, string childName) where T : FrameworkElement
        {
            if (parent == null)
                return null;

            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T element && element.Name == childName)
                    return element;

                var found = FindChild<T>(child, childName);
                if (found != null)
                    return found;
            }

            return null;
        }

        /// <summary>The first descendant of type T.</summary>
        public static T FindVisualChild<T>(this DependencyObject parent) where T : DependencyObject
        {
            if (parent == null)
                return null;

            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T found)
                    return found;

                found = FindVisualChild<T>(child);
                if (found != null)
                    return found;
            }

            return null;
        }

        /// <summary>The element itself or its nearest ancestor of type T.</summary>
        public static T VisualUpwardSearch<T>(DependencyObject source) where T : DependencyObject
        {
            while (source != null && !(source is T))
                source = source is Visual ? VisualTreeHelper.GetParent(source) : LogicalTreeHelper.GetParent(source);
            return source as T;
        }

        /// <summary>The tree view item of an item at any depth below the items control.</summary>
        public static TreeViewItem ContainerFromItem(ItemsControl itemsControl, object item)
        {
            if (itemsControl.ItemContainerGenerator.ContainerFromItem(item) is TreeViewItem container)
                return container;

            foreach (var child in itemsControl.Items)
            {
                if (itemsControl.ItemContainerGenerator.ContainerFromItem(child) is TreeViewItem childContainer
                    && ContainerFromItem(childContainer, item) is TreeViewItem found)
                    return found;
            }

            return null;
        }

        /// <summary>The view model of the view shown in a tab.</summary>
        public static ITabViewModel GetTabViewModel(TabItem tabItem)
        {
            return (tabItem?.Content as FrameworkElement)?.DataContext as ITabViewModel;
        }
    }
}
