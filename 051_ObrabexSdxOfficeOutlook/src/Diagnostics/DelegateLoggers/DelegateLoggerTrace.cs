/*
 * Traces an exception, then recurses into each inner exception with depth + 1, so the outermost is
 * logged as DelegateOuterException and every nested one as DelegateException.
 */
using System;

namespace Obrabex.Sdx.Office.Outlook.Diagnostics.DelegateLoggers
{
    internal static class DelegateLoggerTrace
    {
        internal static void TraceException(string name, Exception ex, IDelegateLogger logger, int depth = 0)
        {
            logger.Trace(depth == 0 ? AddinEventIds.DelegateOuterException : AddinEventIds.DelegateException, name, ex);

            if (ex.InnerException != null)
            {
                TraceException(name, ex.InnerException, logger, depth + 1);
            }
        }
    }
}
