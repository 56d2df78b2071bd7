/*
 * Runs the wrapped action and, on any exception, calls the add-in's shutdown handler with a null
 * sender, then swallows the exception instead of rethrowing it.
 */
using System;

namespace Obrabex.Sdx.Office.Outlook.Diagnostics.DelegateWrappers
{
    internal sealed class ShutdownAddinOnFailureDelegateWrapper : IDelegateWrapper
    {
        public void Execute(string name, IDelegateLogger logger, Action next)
        {
            try
            {
                next?.Invoke();
            }
            catch
            {
                // If this call itself throws, that exception propagates in place of the original
                // one.
                Globals.SwitchAddin.SwitchAddinShutdown(null, EventArgs.Empty);
                //Exception is not rethrown assuming successful execution of above line
            }
        }
    }
}
