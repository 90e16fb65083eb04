/*
 * Renders a Windows Forms control into a new bitmap of the given size. It sends WM_PRINT to the
 * control's window with the client, non-client and children flags, so the control draws itself
 * into the bitmap's device context.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;

namespace Dratanor.ConnectionManager.Wpf.Utills
{
    public class WinFormsControlPainter
    {
        // from winuser.h
        private const int WM_PRINT = 0x0317;
        private const int PRF_CLIENT = 0x00000004;
        private const int PRF_CHILDREN = 0x00000010;
        private const int PRF_NON_CLIENT = 0x00000002;
        private const int COMBINED_PRINTFLAGS = PRF_CLIENT | PRF_NON_CLIENT | PRF_CHILDREN;

        [DllImport("USER32.DLL", EntryPoint = "SendMessage")]
        private static extern int SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, int lParam);

        /// <summary>
        /// The drawing runs synchronously on the WPF application's dispatcher thread, so the image
        /// is complete when returned. The caller owns the returned Image and must dispose it.
        /// </summary>
        public static Image PaintControl(int width, int height, Control control)
        {
            Image img = new Bitmap(width, height);
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                var graphics = Graphics.FromImage(img);
                IntPtr controlHandle = control.Handle;
                IntPtr graphicsHandle = graphics.GetHdc();

                // The device context is released after the message returns, which lets the bitmap
                // hold the painted pixels.
                SendMessage(controlHandle, WM_PRINT, graphicsHandle, COMBINED_PRINTFLAGS);
                graphics.ReleaseHdc(graphicsHandle);
            });

            return img;
        }
    }
}
