/*
 * Tracks open tab windows and, while one is being dragged, works out which other registered window
 * lies under the cursor and whether it accepts the drag or the drop. Windows join through Register
 * and leave through Unregister, or on their own when they close. That list is the shared state
 * behind the hit test, the effect resets and the tag and group lookups. DragMoving is called as
 * the drag moves, and DragDrop or DragCancel end it. Both of those finish by clearing drag effects
 * on every registered window.
 */
using Dratanor.ConnectionManager.Core.ViewModels;
using Dratanor.ConnectionManager.Core.ViewModels.Sessions;
using Dratanor.ConnectionManager.Wpf.UserControls;
using Dratanor.ConnectionManager.Wpf.Utills;
using Microsoft.Extensions.Logging;
using MvvmCross.Platforms.Wpf.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Dratanor.ConnectionManager.Wpf.Managers
{
    public class DragWindowManager : IDragWindowManager
    {
        private readonly ILogger<DragWindowManager> log;
        /// <summary>
        /// Registered windows in registration order; Register keeps duplicates out, and closing a
        /// window removes it through the Closed handler.
        /// </summary>
        private List<ITabWindow> draggableWindows = new List<ITabWindow>();

        public DragWindowManager(ILoggerFactory mvxLogProvider)
        {
            log = mvxLogProvider.CreateLogger<DragWindowManager>();
        }

        /// <summary>
        /// The Contains check makes repeat calls harmless and attaches the Closed handler once per
        /// window; the cast to Window throws if the ITabWindow is not a WPF Window.
        /// </summary>
        public void Register(ITabWindow window)
        {
            log.LogDebug("Register " + (window as Window)?.Title);
            if (!draggableWindows.Contains(window))
            {
                draggableWindows.Add(window);
                ((Window)window).Closed += DragWindowManager_Closed;
            }
        }

        public void Unregister(ITabWindow window)
        {
            log.LogDebug("Unregister " + (window as Window)?.Title);
            if (draggableWindows.Contains(window))
            {
                draggableWindows.Remove(window);
            }
        }

        /// <summary>
        /// Runs when a registered window closes, so a closed window is no longer returned by the
        /// hit test or the lookups.
        /// </summary>
        private void DragWindowManager_Closed(object sender, EventArgs e)
        {
            if (sender is ITabWindow window)
                Unregister(window);
        }

        /// <summary>
        /// Walks the native windows below the dragged one in Z-order, starting from its own handle,
        /// so the dragged window itself is never hit. Returns the first window whose screen
        /// rectangle contains the point and which is registered here. Unregistered windows covering
        /// the point are passed over, and the result is null when nothing matches.
        /// </summary>
        private ITabWindow FindTargetWindow(ITabWindow window, Point mousePosition)
        {
            // Source supplies the native handle the walk starts from, so no search is possible
            // without it.
            if (window.Source == null)
            {
                throw new Exception("Tab Window Source property is null");
            }

            ITabWindow targetWindow = null;
            for (var handle = WinapiUtils.User32.GetWindow(window.Source.Handle, WinapiUtils.User32.GW_HWNDNEXT);
                 handle != IntPtr.Zero;
                 handle = WinapiUtils.User32.GetWindow(handle, WinapiUtils.User32.GW_HWNDNEXT))
            {
                WinapiUtils.User32.RECT windowRect = new WinapiUtils.User32.RECT();
                // A nonzero return means the rectangle was read; handles whose rectangle cannot be
                // read are skipped.
                if (WinapiUtils.User32.GetWindowRect(handle, ref windowRect) != IntPtr.Zero)
                {
                    if (IsPointInsideRect(mousePosition, windowRect))
                    {
                        foreach (ITabWindow tw in draggableWindows)
                        {
                            if (handle == tw?.Source.Handle)
                            {
                                targetWindow = tw;
                                // After the break, the loop's step asks GetWindow for the window
                                // after a zero handle, which returns zero, so the walk ends at the
                                // first match.
                                handle = IntPtr.Zero;
                                break;
                            }
                        }
                    }
                }
            }

            return targetWindow;
        }

        /// <summary>
        /// A dragged group window is ignored entirely, with no hit test and no effect reset. A
        /// non-group target is asked directly whether it accepts the hover. A group target is asked
        /// only when the SSH check below passes. When no registered window is under the cursor, all
        /// tab header effects are cleared.
        /// </summary>
        public void DragMoving(ITabWindow window, Point mousePosition)
        {
            if (window.IsGroupWindow)
                return;

            var target = FindTargetWindow(window, mousePosition);
            if (target != null)
            {
                if (target.IsGroupWindow)
                {
                    //  All tabs in the dragged window are SSH sessions => allowed to merge
                    if (window.TabControl.Items.OfType<TabItem>().ToList().All(i => ((i.Content as MvxWpfView)?.DataContext is ISshSessionViewModel)))
                    {
                        if (target.ProcessDraggingOver(mousePosition))
                        {
                            log.LogDebug("TabWindow.ProcessDraggingOver(" + (window as Window)?.Title + ") => true");
                            return;
                        }
                    }
                }
                else if (target.ProcessDraggingOver(mousePosition))
                {
                    log.LogDebug("TabWindow.ProcessDraggingOver(" + (window as Window)?.Title + ") => true");
                    return;
                }
                else
                {
                    log.LogDebug("TabWindow.ProcessDraggingOver(" + (window as Window)?.Title + ") => false");
                    return;
                }
            }
            else
            {
                ResetDragEffects();
            }
        }

        /// <summary>
        /// The dragged window learns the outcome before the target's ProcessDroppingAfter runs, and
        /// that call is reached only when a target was found and accepted. For example, with no
        /// window under the cursor, result is false, the window gets OnDraggingEnded(false) and
        /// only the effects are reset.
        /// </summary>
        public void DragDrop(ITabWindow window, Point mousePosition)
        {
            var target = FindTargetWindow(window, mousePosition);
            var result = target?.ProcessDroppingOn(window, mousePosition) ?? false;
            log.LogDebug("TabWindow.ProcessDroppingOn({0}), dropped: {1}", (window as Window)?.Title ?? String.Empty, result);
            window.OnDraggingEnded(result, mousePosition);
            if (result)
            {
                target.ProcessDroppingAfter();
            }
            ResetDragEffects();
        }

        /// <summary>
        /// Always ends the drag with a false outcome; the target under the cursor, if any, still
        /// receives ProcessDroppingOver before the effects are reset.
        /// </summary>
        public void DragCancel(ITabWindow window, Point mousePosition)
        {
            var target = FindTargetWindow(window, mousePosition);
            target?.ProcessDroppingOver(mousePosition);
            log.LogDebug("TabWindow.ProcessDroppingOver({0})", (window as Window)?.Title ?? String.Empty);
            window.OnDraggingEnded(false, mousePosition);
            ResetDragEffects();
        }

        /// <summary>
        /// Only tab controls of type DragSupportTabControl carry a drag effect; other tab controls
        /// are left untouched.
        /// </summary>
        private void ResetDragEffects()
        {
            foreach (var wnd in draggableWindows)
            {
                if (wnd.TabControl is DragSupportTabControl tc)
                {
                    tc.DragEffect = TabHeaderEffects.None;
                }
            }
        }

        /// <summary>
        /// Both edges are inclusive: with left 100 and right 500, an X of 500 counts as inside. The
        /// point must be in the same screen coordinates that GetWindowRect returns.
        /// </summary>
        private bool IsPointInsideRect(Point point, WinapiUtils.User32.RECT rect)
        {
            return point.X >= rect.left
                && point.X <= rect.right
                && point.Y >= rect.top
                && point.Y <= rect.bottom;
        }

        /// <summary>
        /// Returns the first registered window, in registration order, with a tab whose content's
        /// data context is an ITabViewModel carrying exactly this tag (ordinal string equality).
        /// Windows without a tab control are skipped, and the result is null when nothing matches.
        /// </summary>
        public ITabWindow FindWindowBySessionTag(string tag)
        {
            log.LogDebug("FindWindowBySessionTag(" + tag + ")");
            foreach (var window in draggableWindows)
            {
                if (window.TabControl == null)
                    continue;

                foreach (var item in window.TabControl.Items)
                {
                    var ti = item as TabItem;
                    var vm = ti?.Content as FrameworkElement;
                    if (vm?.DataContext is ITabViewModel tvm)
                    {
                        if(tvm.Tag == tag)
                        {
                            return window;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same scan as FindWindowBySessionTag, but matches a tab whose data context is an
        /// ISecretGroupViewModel with a Group.Id equal to id.
        /// </summary>
        public ITabWindow FindWindowByGroupId(string id)
        {
            log.LogDebug("FindWindowBySessionTag(" + id + ")");
            foreach (var window in draggableWindows)
            {
                if (window.TabControl == null)
                    continue;

                foreach (var item in window.TabControl.Items)
                {
                    var ti = item as TabItem;
                    var vm = ti?.Content as FrameworkElement;
                    if (vm?.DataContext is ISecretGroupViewModel tvm)
                    {
                        if (tvm.Group.Id == id)
                        {
                            return window;
                        }
                    }
                }
            }
            return null;
        }
    }
}
