/*
 * Reports the pixel size of a tab's content area in the main tab control. The content's layout
 * size in device-independent units is multiplied by the horizontal device scale. For example, 800
 * units at a factor of 1.5 becomes 1200 pixels. The fallback size is 1024×768 when no tab content
 * has been laid out yet.
 */
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Wpf.UserControls;
using Dratanor.ConnectionManager.Wpf.Utills;
using MvvmCross;
using System;

namespace Dratanor.ConnectionManager.Wpf.Managers
{
    internal sealed class LayoutManager : ILayoutManager
    {
        public Rectangle GetTabContentAreaSize(DragSupportTabControl tabCtl = null, Type type = null)
        {
            if (tabCtl == null)
            {
                // When no control is passed, the tab control named "AppTabs" is looked up in the
                // main window.
                tabCtl = WpfUtils.FindChild<DragSupportTabControl>(Application.Current.MainWindow, "AppTabs");
            }

            var dpiFactor = 1d;

            try
            {
                // If the control has no presentation source yet, the call throws, and the factor
                // stays 1.
                dpiFactor = PresentationSource.FromVisual(tabCtl).CompositionTarget.TransformToDevice.M11;
            }
            catch
            { }

            Rectangle result = new Rectangle(0, 0, 1024, 768);

            // Only tabs whose content has a non-zero laid-out size count. Without a type, the
            // first such tab wins.
            foreach (var item in tabCtl.Items)
            {
                if ((item is TabItem tab) && tab.Content != null)
                {
                    if (tab.Content is FrameworkElement content && content.ActualHeight > 0 && content.ActualWidth > 0)
                    {
                        result = new Rectangle(0, 0, (int)(content.ActualWidth * dpiFactor), (int)(content.ActualHeight * dpiFactor));

                        // With a type and more than one tab, tabs whose DataContext type differs
                        // are skipped. If none match, the size of the last laid-out tab seen is
                        // returned through result.
                        if (type != null && tabCtl.Items.Count > 1)
                        {
                            if (content.DataContext.GetType() != type)
                            {
                                continue;
                            }

                            return new Rectangle(0, 0, (int)(content.ActualWidth * dpiFactor), (int)(content.ActualHeight * dpiFactor));
                        }

                        return new Rectangle(0, 0, (int)(content.ActualWidth * dpiFactor), (int)(content.ActualHeight * dpiFactor));
                    }
                }
            }

            return result;
        }
    }
}
