/*
 * Brings a running browser's main window to the front by mapping the browser kind to its process
 * name and calling the Win32 SwitchToThisWindow. Unknown browser kinds, and browsers with no
 * process that has a main window, are ignored.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using Dratanor.ConnectionManager.WebPasswords.Common.Interfaces;
using Dratanor.ConnectionManager.WebPasswords.Common;

namespace Dratanor.ConnectionManager.Wpf.Managers
{
    public class WebBrowserManager : IWebBrowserManager
    {
        private static readonly Dictionary<BrowserTypesEnum, string> processNames = new Dictionary<BrowserTypesEnum, string>() { { BrowserTypesEnum.Firefox, "firefox" }, { BrowserTypesEnum.Chrome, "chrome" }, { BrowserTypesEnum.Edge, "msedge" }};

        [DllImport("user32.dll")]
        private static extern int SwitchToThisWindow(IntPtr hwnd, bool fUnknown); 

        public void SetForegroundBrowser(BrowserTypesEnum browser)
        {
            if (!processNames.ContainsKey(browser))
            {
                return;
            }
            // Several processes can share the name, so the first one that owns a main window is
            // used.
            var proc = Process.GetProcessesByName(processNames[browser]).FirstOrDefault(p => p.MainWindowHandle != IntPtr.Zero);
            if (proc == null)
            {
                return;
            }

            if (proc.MainWindowHandle != IntPtr.Zero)
            {
                SwitchToThisWindow(proc.MainWindowHandle, true);
            }
        }
    }
}
