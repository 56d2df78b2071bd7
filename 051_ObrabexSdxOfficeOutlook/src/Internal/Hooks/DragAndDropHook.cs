using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;

namespace Obrabex.Sdx.Office.Outlook.Internal.Hooks
{
    /// <summary>
    /// Hooks each open inspector's window so that files dropped on it reach the action that takes
    /// them as large file transfer attachments: the window accepts dropped files (DragAcceptFiles)
    /// and is subclassed; on WM_DROPFILES the dropped paths are read and handed to the action.
    /// An inspector without a window handle (not an IOleWindow) is not hooked.
    /// </summary>
    internal static class DragAndDropHook
    {
        private const int WM_DROPFILES = 0x0233;
        private static readonly Dictionary<Inspector, DropWindow> Windows = new Dictionary<Inspector, DropWindow>();

        public static void RegisterInspector(Inspector inspector, Action<IEnumerable<string>> onFilesDropped)
        {
            var handle = new OutlookWin32Window(inspector).Handle;
            lock (Windows)
            {
                UnRegisterInspector(inspector);
                if (handle != IntPtr.Zero)
                    Windows[inspector] = new DropWindow(handle, onFilesDropped);
            }
        }

        public static void UnRegisterInspector(Inspector inspector)
        {
            lock (Windows)
            {
                if (Windows.TryGetValue(inspector, out var window))
                {
                    Windows.Remove(inspector);
                    window.Unhook();
                }
            }
        }

        /// <summary>The inspector's window, subclassed: WM_DROPFILES goes to the action, all else to the window.</summary>
        private sealed class DropWindow : NativeWindow
        {
            private readonly Action<IEnumerable<string>> _onFilesDropped;

            public DropWindow(IntPtr handle, Action<IEnumerable<string>> onFilesDropped)
            {
                _onFilesDropped = onFilesDropped;
                AssignHandle(handle);
                DragAcceptFiles(handle, true);
            }

            public void Unhook()
            {
                // A destroyed window has already released its handle.
                if (Handle != IntPtr.Zero)
                {
                    DragAcceptFiles(Handle, false);
                    ReleaseHandle();
                }
            }

            protected override void WndProc(ref Message m)
            {
                if (m.Msg == WM_DROPFILES)
                {
                    _onFilesDropped(DroppedFiles(m.WParam));
                    m.Result = IntPtr.Zero;
                    return;
                }
                base.WndProc(ref m);
            }

            private static string[] DroppedFiles(IntPtr drop)
            {
                try
                {
                    var files = new string[DragQueryFile(drop, uint.MaxValue, null, 0)];
                    for (uint i = 0; i < files.Length; i++)
                    {
                        var name = new StringBuilder((int)DragQueryFile(drop, i, null, 0) + 1);
                        DragQueryFile(drop, i, name, (uint)name.Capacity);
                        files[i] = name.ToString();
                    }
                    return files;
                }
                finally
                {
                    DragFinish(drop);
                }
            }
        }

        [DllImport("shell32.dll")]
        private static extern void DragAcceptFiles(IntPtr hWnd, bool fAccept);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern uint DragQueryFile(IntPtr hDrop, uint iFile, StringBuilder lpszFile, uint cch);

        [DllImport("shell32.dll")]
        private static extern void DragFinish(IntPtr hDrop);
    }
}
