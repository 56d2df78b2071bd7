using System;
using System.Runtime.InteropServices;
using System.Windows.Automation;

namespace Obrabex.Sdx.Office.Outlook.Internal
{
    /// <summary>
    /// Window helpers for Outlook windows.
    /// </summary>
    internal static class OutlookWindowsTools
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct GuiThreadInfo
        {
            public int cbSize;
            public int flags;
            public IntPtr hwndActive;
            public IntPtr hwndFocus;
            public IntPtr hwndCapture;
            public IntPtr hwndMenuOwner;
            public IntPtr hwndMoveSize;
            public IntPtr hwndCaret;
            public int left, top, right, bottom;
        }

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, IntPtr processId);

        [DllImport("user32.dll")]
        private static extern bool GetGUIThreadInfo(uint threadId, ref GuiThreadInfo info);

        /// <summary>
        /// The recipient field that has the keyboard focus in the window's thread, told by the
        /// accessible name Outlook gives the field (To, Cc, Bcc); any other control is Unknown.
        /// </summary>
        public static InspectorFocusedControl GetFocusedControlForInspector(IntPtr handle)
        {
            var info = new GuiThreadInfo { cbSize = Marshal.SizeOf(typeof(GuiThreadInfo)) };
            if (!GetGUIThreadInfo(GetWindowThreadProcessId(handle, IntPtr.Zero), ref info) || info.hwndFocus == IntPtr.Zero)
            {
                return InspectorFocusedControl.Unknown;
            }

            switch (AutomationElement.FromHandle(info.hwndFocus).Current.Name?.Trim().ToLowerInvariant())
            {
                case "to":
                    return InspectorFocusedControl.To;
                case "cc":
                    return InspectorFocusedControl.Cc;
                case "bcc":
                    return InspectorFocusedControl.Bcc;
                default:
                    return InspectorFocusedControl.Unknown;
            }
        }
    }
}
