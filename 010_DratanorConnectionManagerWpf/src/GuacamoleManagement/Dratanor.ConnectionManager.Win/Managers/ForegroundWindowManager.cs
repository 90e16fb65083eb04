/*
 * Brings the application's main window to the foreground through the Win32 SetForegroundWindow
 * call, run synchronously on the WPF dispatcher thread, where the main window must be accessed.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using Dratanor.ConnectionManager.Common.Interfaces;

namespace Dratanor.ConnectionManager.Wpf.Managers
{
    class ForegroundWindowManager : IForegroundWindowManager
    {
        [DllImport("user32.dll")]
        static extern int SetForegroundWindow(IntPtr hwnd);


        public void SetForegroundMainWindow()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                SetForegroundWindow(new WindowInteropHelper(Application.Current.MainWindow).Handle);
            });
        }
    }
}
