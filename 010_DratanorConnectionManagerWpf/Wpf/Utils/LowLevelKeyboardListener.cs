using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Dratanor.ConnectionManager.Wpf.Utills
{
    /// <summary>
    /// A low-level keyboard hook (WH_KEYBOARD_LL) that MainView installs while it is shown; every key is passed on.
    /// </summary>
    public class LowLevelKeyboardListener
    {
        private const int WH_KEYBOARD_LL = 13;

        private delegate IntPtr LowLevelKeyboardProc(int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr SetWindowsHookEx(int idHook, LowLevelKeyboardProc lpfn, IntPtr hMod, uint dwThreadId);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool UnhookWindowsHookEx(IntPtr hhk);

        [DllImport("user32.dll")]
        private static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetModuleHandle(string lpModuleName);

        private readonly LowLevelKeyboardProc proc;
        private IntPtr hookId = IntPtr.Zero;

        public LowLevelKeyboardListener()
        {
            proc = HookCallback;
        }

        public void HookKeyboard()
        {
            using var module = Process.GetCurrentProcess().MainModule;
            hookId = SetWindowsHookEx(WH_KEYBOARD_LL, proc, GetModuleHandle(module.ModuleName), 0);
        }

        public void UnHookKeyboard()
        {
            if (hookId != IntPtr.Zero)
                UnhookWindowsHookEx(hookId);
            hookId = IntPtr.Zero;
        }

        private IntPtr HookCallback(int nCode, IntPtr wParam, IntPtr lParam)
        {
            return CallNextHookEx(hookId, nCode, wParam, lParam);
        }
    }
}
