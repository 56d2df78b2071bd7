/*
 * Reads a native window's DPI and the bounds of the monitor nearest to it through user32 P/Invoke
 * calls, with the structs laid out sequentially to match the native layouts.
 */
using System;
using System.Runtime.InteropServices;

namespace Obrabex.ControlLibraries.UserDialogs.Utils
{
    /// <summary>
    /// DPI and monitor of a native window (user32).
    /// </summary>
    public static class DpiHelper
    {
        private const int MONITOR_DEFAULTTONEAREST = 2;

        [StructLayout(LayoutKind.Sequential)]
        public struct Rect
        {
            public int Left, Top, Right, Bottom;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MonitorInfo
        {
            public int Size;
            public Rect Monitor;
            public Rect WorkArea;
            public uint Flags;
        }

        [DllImport("user32.dll")]
        private static extern uint GetDpiForWindow(IntPtr hwnd);

        [DllImport("user32.dll")]
        internal static extern IntPtr MonitorFromWindow(IntPtr hwnd, int flags);

        [DllImport("user32.dll")]
        private static extern bool GetMonitorInfo(IntPtr monitor, ref MonitorInfo info);

        /// <summary>The window's DPI; 96 where Windows has no per-monitor DPI (before Windows 10 1607).</summary>
        public static double GetDpiForHwnd(IntPtr hwnd)
        {
            try
            {
                // A return of 0 is mapped to 96. A user32 without this export throws
                // EntryPointNotFoundException, which is also mapped to 96, the standard 100%
                // scale.
                var dpi = GetDpiForWindow(hwnd);
                return dpi == 0 ? 96 : dpi;
            }
            catch (EntryPointNotFoundException)
            {
                return 96;
            }
        }

        public static MonitorInfo GetMonitorInfoForHwnd(IntPtr hwnd)
        {
            // GetMonitorInfo needs Size set to the struct's byte size before the call, and
            // MONITOR_DEFAULTTONEAREST picks the closest monitor when the window is on none.
            var info = new MonitorInfo { Size = Marshal.SizeOf(typeof(MonitorInfo)) };
            GetMonitorInfo(MonitorFromWindow(hwnd, MONITOR_DEFAULTTONEAREST), ref info);
            return info;
        }
    }
}
