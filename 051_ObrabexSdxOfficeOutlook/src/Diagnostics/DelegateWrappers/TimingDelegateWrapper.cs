/*
 * Measures the wrapped action with a Stopwatch and traces the elapsed milliseconds as
 * DelegateTiming; nothing is logged if the action throws.
 */
using System;
using System.Diagnostics;

namespace Obrabex.Sdx.Office.Outlook.Diagnostics.DelegateWrappers
{
    internal sealed class TimingDelegateWrapper : IDelegateWrapper
    {
        public void Execute(string name, IDelegateLogger logger, Action next)
        {
            var stopwatch = Stopwatch.StartNew();
            next?.Invoke();
            stopwatch.Stop();
            logger.Trace(AddinEventIds.DelegateTiming, name, stopwatch.ElapsedMilliseconds);
        }
    }
}
