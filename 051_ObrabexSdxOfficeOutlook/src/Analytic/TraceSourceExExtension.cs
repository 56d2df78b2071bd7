/*
 * Lets callers read and change the listeners of an analytics trace source through ITraceSource.
 * Each method acts only when the source is a TraceSourceEx of AnalyticJourneyId. For any other
 * implementation, Listeners returns an empty list, ContainsListener returns false, and AddListener
 * and RemoveListener do nothing.
 */
using Obrabex.Common.Diagnostics;
using Obrabex.Sdx.Office.Outlook.Analytic.Id;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Obrabex.Sdx.Office.Outlook.Analytic
{
    public static class TraceSourceExExtension
    {
        public static IList<TraceListener> Listeners(this ITraceSource<AnalyticJourneyId> traceSource)
        {
            var traceListeners = new List<TraceListener>();
            if (traceSource is TraceSourceEx<AnalyticJourneyId> traceSourceEx)
            {
                // The listeners are copied into a new list, so adding to or removing from the
                // returned list leaves the source unchanged; RemoveListener must be used for that.
                traceListeners.AddRange(traceSourceEx.Listeners.Cast<TraceListener>());
            }
            return traceListeners;
        }

        public static bool ContainsListener(this ITraceSource<AnalyticJourneyId> traceSource, TraceListener traceListener)
        {
            // A null source or one of another type gives false.
            return (traceSource as TraceSourceEx<AnalyticJourneyId>)?.Listeners.Contains(traceListener) ?? false;
        }

        public static void AddListener(this ITraceSource<AnalyticJourneyId> traceSource, TraceListener traceListener)
        {
            if (traceSource is TraceSourceEx<AnalyticJourneyId> traceSourceEx) { traceSourceEx.Listeners.Add(traceListener); }
        }

        public static void RemoveListener(this ITraceSource<AnalyticJourneyId> traceSource, TraceListener traceListener)
        {
            if (traceSource is TraceSourceEx<AnalyticJourneyId> traceSourceEx) { traceSourceEx.Listeners.Remove(traceListener); }
        }
    }
}
