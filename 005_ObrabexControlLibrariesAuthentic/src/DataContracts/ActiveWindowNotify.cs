/*
 * Reports the current process's main window handle through IProcessAdapter, tracing any exception
 * and returning a zero handle instead of throwing.
 */
using Obrabex.Common.Diagnostics;
using Obrabex.ControlLibraries.Authentication.ErrorCodes;
using Obrabex.libraries.OutlookDeveloperFramework.Contracts;
using System;

namespace Obrabex.ControlLibraries.Authentication.DataContracts
{
    public class ActiveWindowNotify : IActiveWindowNotify
    {
        private readonly ITraceSource<TraceCodes> _logger;
        private readonly IProcessAdapter _process;
        public ActiveWindowNotify(ITraceSource<TraceCodes> logger, IProcessAdapter process)
        {
            _logger = logger;
            _process = process;
        }

        public IntPtr ActiveOutlookWindow()
        {
            try
            {
                return _process.MainWindowHandle;
            }
            catch (Exception ex)
            {
                _logger.Trace(TraceCodes.UnableToDetermineMainWindowHandle, ex);
                // IntPtr.Zero is also what a process without a main window reports, so callers
                // cannot tell the two cases apart.
                return IntPtr.Zero;
            }
        }
    }
}
