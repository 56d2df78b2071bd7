/*
 * Runs the wrapped action, logs any exception chain through DelegateLoggerTrace and swallows it,
 * so the caller continues as if the action had succeeded.
 */
using Obrabex.Sdx.Office.Outlook.Diagnostics.DelegateLoggers;
using System;

namespace Obrabex.Sdx.Office.Outlook.Diagnostics.DelegateWrappers
{
    internal sealed class TryCatchDelegateWrapper : IDelegateWrapper
    {
        public void Execute(string name, IDelegateLogger logger, Action next)
        {
            try
            {
                next?.Invoke();
            }
            catch (Exception ex)
            {
                DelegateLoggerTrace.TraceException(name, ex, logger);
            }
        }
    }
}
