/*
 * Runs an action and reports how long it took as a TimedActionResult. If the action throws, the
 * exception propagates and no result is returned.
 */
using System;
using System.Diagnostics;

namespace Obrabex.Sdx.Office.Outlook.Startup
{
    static class TimedAction
    {
        public static TimedActionResult Execute(Action toExecute)
        {
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            toExecute();
            stopWatch.Stop();
            return new TimedActionResult(stopWatch.Elapsed);
        }
    }

    class TimedActionResult
    {
        public TimedActionResult(TimeSpan time)
        {
            Time = time;
        }

        public TimeSpan Time { get; }
    }
}
