/*
 * Embeds another application's top-level window inside this WinForms control through user32 calls.
 * SetChildWindow stores the window handle, sizes the control to its parent, gives the window a
 * bare popup style, reparents it under this control's handle and stretches it to fill the control.
 * From then on the Resize handler keeps it filling the control. SetChildWindow needs a Parent to
 * be set. If Parent is null, the exception is caught and Handle is returned without embedding
 * anything.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Dratanor.ConnectionManager.Wpf.WinForms
{
    public partial class ExternalAppWfmControl : UserControl
    {
        /// <summary>
        /// Handle of the hosted window. It stays IntPtr.Zero until SetChildWindow runs, and the
        /// Resize handler checks for that before moving anything.
        /// </summary>
        private IntPtr appHandle;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern long SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        [DllImport("user32.dll")]
        private static extern int ShowWindow(IntPtr hWnd, uint Msg);

        [DllImport("user32.dll", SetLastError = true)]
        static extern bool MoveWindow(IntPtr hwnd, int x, int y, int cx, int cy, bool repaint);

        const int SW_HIDE = 0;
        const int SW_SHOWDEFAULT = 10;

        private enum WindowLongFlags : int
        {
            GWL_STYLE = -16,
        }

        // Set window attributes
        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, uint dwNewLong);

        public ExternalAppWfmControl()
        {
            InitializeComponent();
            AutoSize = true;
            Anchor = AnchorStyles.None;
            Dock = DockStyle.Fill;
        }

        public IntPtr SetChildWindow(IntPtr appHandle, double width, double heigth)
        {
            this.appHandle = appHandle;
            try
            {
                Height = Parent.Height;
                Width = Parent.Width;

                // Replaces the whole style value with WS_POPUP alone, so caption and border bits
                // are cleared.
                SetWindowLong(this.appHandle, (int)WindowLongFlags.GWL_STYLE, WindowStyles.WS_POPUP);
                ShowWindow(this.appHandle, SW_HIDE);
                ShowWindow(this.appHandle, SW_SHOWDEFAULT);
                SetParent(this.appHandle, Handle);

                // Coordinates are now relative to this control, so origin 0,0 with the control's
                // size covers it exactly.
                MoveWindow(this.appHandle, 0, 0, Width, Height, true);
                return Handle;
            }
            catch
            {
                // The same handle is returned whether embedding completed or threw.
                return Handle;
            }
        }

        public abstract class WindowStyles
        {
            public const uint WS_POPUP = 0x80000000;
        }

        private void ExternalAppWfmControl_Resize(object sender, EventArgs e)
        {
            if (appHandle != IntPtr.Zero)
            {
                MoveWindow(appHandle, 0, 0, Width, Height, true);
            }
        }
    }
}
