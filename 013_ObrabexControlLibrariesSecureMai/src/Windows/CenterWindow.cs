using System;
using System.Windows;
using System.Windows.Interop;

namespace Obrabex.ControlLibraries.SecureMail.Windows
{
    /// <summary>
    /// A window shown modally over a native owner window (e.g. Outlook's) and centred on it.
    /// </summary>
    public class CenterWindow : Window
    {
        public bool? ShowDialog(IntPtr owner)
        {
            new WindowInteropHelper(this).Owner = owner;
            WindowStartupLocation = owner == IntPtr.Zero ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner;
            return ShowDialog();
        }
    }
}
