/*
 * Puts the WPF application into a busy state and back: it shows a wait cursor, disables the main
 * window, and saves and then restores keyboard focus. The base class calls the two overrides. Each
 * one runs its work directly when already on the UI dispatcher thread, and otherwise marshals the
 * work there and awaits it, because the cursor and window state belong to that thread.
 * DisableInput and EnableInput share focusedControl, so they are meant to alternate.
 */
using Dratanor.ConnectionManager.Core.Managers;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Dratanor.ConnectionManager.Wpf.Managers
{
    public class AppWaitStateManager : AppWaitStateManagerBase
    {
        /// <summary>
        /// The element that had keyboard focus when input was disabled; it is cleared once focus
        /// has been given back.
        /// </summary>
        private IInputElement focusedControl;

        protected override async Task ActivateAppWaitStateOnTargetPlatform()
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                DisableInput();
            }
            else
            {
                await Application.Current?.Dispatcher?.InvokeAsync(() =>
                {
                    DisableInput();
                });
            }
        }

        protected override async Task DeactivateAppWaitStateOnTargetPlatform()
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                EnableInput();
            }
            else
            {
                await Application.Current?.Dispatcher?.InvokeAsync(() =>
                {
                    EnableInput();
                });
            }
        }

        private void DisableInput()
        {
            Mouse.OverrideCursor = Cursors.Wait;
            Mouse.UpdateCursor();
            Application.Current.MainWindow.IsEnabled = false;

            // Focus is saved only when the grid named MainViewGrid is found, which is the same
            // condition EnableInput needs in order to restore it.
            var mainGrid = FindChild<Grid>(Application.Current.MainWindow, "MainViewGrid");

            if (mainGrid != null)
            {
                focusedControl = Keyboard.FocusedElement;
            }
        }

        private void EnableInput()
        {
            Mouse.OverrideCursor = null;
            Mouse.UpdateCursor();
            Application.Current.MainWindow.IsEnabled = true;
            var mainGrid = FindChild<Grid>(Application.Current.MainWindow, "MainViewGrid");

            if (mainGrid != null && focusedControl != null)
            {
                // Sets the logical focus inside the grid's focus scope and then the keyboard
                // focus, so both point to the restored element.
                FocusManager.SetFocusedElement(mainGrid, focusedControl);
                Keyboard.Focus(focusedControl);
                focusedControl = null;
            }
        }

        /// <summary>
        /// Depth-first search of the visual tree for the first element of type T whose Name equals
        /// childName, or the first T of any name when childName is null or empty. It returns null
        /// when parent is null or nothing matches.
        /// </summary>
        private static T FindChild<T>(DependencyObject parent, string childName)
        where T : DependencyObject
        {
            // Confirm parent is valid. 
            if (parent == null) return null;

            T foundChild = null;

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                // If the child is of the requested type
                if (child is T)
                {
                    // If no child name is set for search
                    if (string.IsNullOrEmpty(childName))
                    {
                        foundChild = child as T;
                        break;
                    }
                    // If the child's name is of the request name
                    else if (child is FrameworkElement element && element.Name == childName)
                    {
                        foundChild = child as T;
                        break;
                    }
                }
                
                // A match returned by the recursive call on the previous child is caught here and
                // stops the loop.
                if (foundChild != null)
                    break;

                // Recursively drill down the tree
                foundChild = FindChild<T>(child, childName);
            }

            return foundChild;
        }
    }
}
