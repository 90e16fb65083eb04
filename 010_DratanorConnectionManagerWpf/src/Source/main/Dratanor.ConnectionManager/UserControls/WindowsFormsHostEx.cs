using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace Dratanor.ConnectionManager.Wpf.UserControls
{
    /// <summary>
    /// This is just like the normal WindowsFormsHost except that it
    /// disposes the Control you give it when it is disposed.
    /// </summary>
    class WindowsFormsHostEx : WindowsFormsHost
    {

        private bool disposed = false;

        protected override void Dispose(bool disposing)
        {
            // Repeated Dispose calls do nothing.
            if (disposed) return;

            if (disposing)
            {
                Control child = Child;

                // The child is detached first, so the base disposal no longer holds it.
                Child = null;

                IDisposable disposable = child as IDisposable;

                if (disposable != null)
                {
                    try
                    {
                        // Errors from the child's Dispose are swallowed so that base.Dispose still
                        // runs.
                        disposable.Dispose();
                    }
                    catch
                    {
                    }
                }
            }

            base.Dispose(disposing);

            disposed = true;
        }

        /// <summary>
        /// Only a Win32Exception raised by an IsEnabled change is suppressed. Every other exception
        /// propagates.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            //On the mstscax it throws an Win32Exception, if the Property IsEnabled is changed, until the connection is established.
            //To resolve this issue, we introduced the exception handling
            try { base.OnPropertyChanged(e); }
            catch (Win32Exception) when (e.Property == UIElement.IsEnabledProperty)
            { }
        }
    }
}
