/*
 * Gives the current process's main window handle, looked up again on each property read rather
 * than cached.
 */
using System;
using System.Diagnostics;

namespace Obrabex.ControlLibraries.Authentication.DataContracts
{
    internal class ProcessAdapter : IProcessAdapter
    {
        public IntPtr MainWindowHandle { get { return ProcessActiveWindowHandle(); } }

        private IntPtr ProcessActiveWindowHandle()
        {
            return Process.GetCurrentProcess().MainWindowHandle;
        }
    }
}
