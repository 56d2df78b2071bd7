/*
 * Traces DelegateLogBefore and DelegateLogAfter with the delegate name around the wrapped action;
 * if the action throws, the after entry is not written.
 */
using System;

namespace Obrabex.Sdx.Office.Outlook.Diagnostics.DelegateWrappers
{
    internal sealed class LoggingBeforeAndAfterDelegateWrapper : IDelegateWrapper
    {
        public void Execute(string name, IDelegateLogger logger, Action next)
        {
            logger.Trace(AddinEventIds.DelegateLogBefore, name);
            next?.Invoke();
            logger.Trace(AddinEventIds.DelegateLogAfter, name);
        }
    }
}
