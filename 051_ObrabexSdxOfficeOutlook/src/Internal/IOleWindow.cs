using System;
using System.Runtime.InteropServices;

namespace Obrabex.Sdx.Office.Outlook.Internal
{
    /// <summary>
    /// A interface that provides methods that enable an object to obtain window handles and to provide context-sensitive Help.
    /// </summary>
    [ComImport]
    [Guid("00000114-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IOleWindow
    {
        /// <summary>
        /// Retrieves a handle to one of the windows participating in in-place activation (frame, document, parent, or in-place object window).
        /// </summary>
        /// <param name="phwnd">A pointer to space for returning the window handle.</param>
        void GetWindow(out IntPtr phwnd);

        /// <summary>
        /// Determines whether context-sensitive Help mode should be entered during an in-place activation session.
        /// </summary>
        /// <param name="fEnterMode">Indicates whether the object should enter context-sensitive Help mode. If TRUE, Help mode should be entered; if FALSE, help mode should be exited.</param>
        void ContextSensitiveHelp([In, MarshalAs(UnmanagedType.Bool)] bool fEnterMode);
    }
}
