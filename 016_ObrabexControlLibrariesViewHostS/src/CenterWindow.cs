using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace Obrabex.ControlLibraries.ViewHost.Services
{
    /// <summary>
    /// Places a WPF window over the centre of a native owner window before it is shown.
    /// </summary>
    public static class CenterWindow
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct Rect
        {
            public int Left, Top, Right, Bottom;
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetWindowRect(IntPtr hWnd, out Rect rect);

        public static void CenterInOwner(Window window, IntPtr owner)
        {
            if (owner == IntPtr.Zero || !GetWindowRect(owner, out Rect rect))
            {
                return;
            }

            // The owner's rectangle is in device pixels; the window's size and position are in
            // device-independent units (1/96 inch).
            var scale = 96.0 / GetDpi();
            var width = double.IsNaN(window.Width) ? window.ActualWidth : window.Width;
            var height = double.IsNaN(window.Height) ? window.ActualHeight : window.Height;
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.Left = (rect.Left + rect.Right) / 2.0 * scale - width / 2;
            window.Top = (rect.Top + rect.Bottom) / 2.0 * scale - height / 2;
        }

        private static double GetDpi()
        {
            using (var graphics = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
            {
                return graphics.DpiX;
            }
        }
    }
}
