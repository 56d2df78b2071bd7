/*
 * Times an action and writes start, end and exception events that share one generated id.
 */
namespace Obrabex.Libraries.Diagnostics.Logging;

using System.Diagnostics;
using Obrabex.Common.Diagnostics;

public class TimedTrace : ITimedTrace
{
    private readonly ITraceSource<TimedTraceEvents> _tracer;

    internal TimedTrace(ITraceSource<TimedTraceEvents> tracer)
    {
        _tracer = tracer;
    }

    public Guid Trace(Action methodToTime, bool throws = false)
    {
        var id = Guid.NewGuid();
        var watch = new Stopwatch();

        _tracer.Trace(TimedTraceEvents.TimedOperationStarted, id.ToString());
        watch.Start();

        try
        {
            methodToTime();
        }
        catch (Exception e)
        {
            // Elapsed is read while the watch still runs; with throws false the exception is
            // swallowed and the id returned.
            _tracer.Trace(TimedTraceEvents.ExceptionTimedOperation, id.ToString(), watch.Elapsed.TotalSeconds, e);
            if (throws) throw;
        }
        finally
        {
            watch.Stop();
            // Runs after a throw too, so a failed call logs both the exception and the end event.
            _tracer.Trace(TimedTraceEvents.TimedOperationEnded, id.ToString(), watch.Elapsed.TotalSeconds);
        }

        return id;
    }
}
