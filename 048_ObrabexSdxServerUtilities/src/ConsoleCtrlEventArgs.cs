/*
 * Carries the console control event that was raised plus a CallDefaultHandler flag that handlers
 * can set.
 */
using System;

namespace Obrabex.Sdx.Server.Utilities
{
    public class ConsoleCtrlEventArgs : EventArgs
    {
        public ConsoleCtrlEventArgs(ConsoleEvent consoleEvent)
        {
            ConsoleEvent = consoleEvent;
        }
        public ConsoleEvent ConsoleEvent { get; private set; }

        public bool CallDefaultHandler { get; set; }
    }
}
