using System;
using System.Windows;
using System.Windows.Interop;
using Obrabex.ControlLibraries.ViewHost.Services;

namespace Obrabex.ControlLibraries.UserDialogs.Utils
{
    /// <summary>
    /// Places dialogs relative to their native owner window.
    /// </summary>
    public static class WindowUtils
    {
        public static void CenterInOwner(Window window, IntPtr owner) => CenterWindow.CenterInOwner(window, owner);

        /// <summary>Centres the window on its owner again when it shows on another monitor than the owner.</summary>
        public static void Reposition(Window window, IntPtr owner)
        {
            var handle = new WindowInteropHelper(window).Handle;
            if (owner == IntPtr.Zero || handle == IntPtr.Zero)
            {
                return;
            }

            if (DpiHelper.MonitorFromWindow(handle, 2) != DpiHelper.MonitorFromWindow(owner, 2))
            {
                CenterInOwner(window, owner);
            }
        }
    }
}
