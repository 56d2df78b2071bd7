using System;
using System.Windows.Forms;

namespace Obrabex.Sdx.Office.Outlook.Internal
{
    /// <summary>Gives the HWND of an Outlook window (explorer, inspector or active window) as a dialog owner.</summary>
    internal sealed class OutlookWin32Window : IWin32Window
    {
        public OutlookWin32Window(object window)
        {
            if (window is IOleWindow oleWindow)
            {
                oleWindow.GetWindow(out var handle);
                Handle = handle;
            }
        }

        public IntPtr Handle { get; }
    }
}
