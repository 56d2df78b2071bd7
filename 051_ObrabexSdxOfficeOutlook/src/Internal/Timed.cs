using System;
using System.Diagnostics;
using Obrabex.Sdx.Office.Outlook.Diagnostics;

namespace Obrabex.Sdx.Office.Outlook.Internal
{
    /// <summary>Runs an action and measures how long it took.</summary>
    internal static class Timed
    {
        public static TimeSpan Execute(Action action)
        {
            var watch = Stopwatch.StartNew();
            action();
            return watch.Elapsed;
        }

        /// <summary>Traces the elapsed time under the given id once the action has finished.</summary>
        public static void Trace(Action action, AddinEventIds id)
        {
            Globals.SwitchAddin.Trace(id, Execute(action));
        }
    }
}
