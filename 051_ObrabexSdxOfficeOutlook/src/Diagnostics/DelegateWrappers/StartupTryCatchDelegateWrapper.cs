/*
 * Logs the full exception chain of a failed startup action and rethrows it wrapped in a
 * SwitchAddinStartupException.
 */
using Obrabex.Sdx.Office.Outlook.Exceptions;
using System;

namespace Obrabex.Sdx.Office.Outlook.Diagnostics.DelegateWrappers
{
    internal sealed class StartupTryCatchDelegateWrapper : IDelegateWrapper
    {
        public void Execute(string name, IDelegateLogger logger, Action next)
        {
            try
            {
                next?.Invoke();
            }
            catch (SwitchAddinStartupException)
            {
                // An exception already wrapped further in is rethrown unchanged, so it is neither
                // logged nor wrapped a second time.
                throw;
            }
            catch (Exception ex)
            {
                DelegateLoggers.DelegateLoggerTrace.TraceException(name, ex, logger);
                throw new SwitchAddinStartupException(ex);
            }
        }
    }
}
