/*
 * Wraps another trace source and forwards every call to it, flushing a cached LogzIo listener
 * after each Log and Trace call. The static helpers look for a LogzIo listener on a given source.
 * AppendListenerToSource caches it and sets its upload callback, while RemoveListenerFromSource
 * caches it and detaches it from that source. The cache is static, so every instance flushes
 * whichever listener was cached last.
 */
using System.Diagnostics;
using Obrabex.Sdx.Office.Outlook.Analytic.Id;
using System;
using System.Linq;
using Obrabex.Common.Diagnostics;

namespace Obrabex.Sdx.Office.Outlook.Analytic
{
    public class ObrabexTraceSource : ITraceSource<AnalyticJourneyId>
    {
        /// <summary>
        /// Starts as a fresh listener attached to no source, and is replaced by whatever the static
        /// helpers find.
        /// </summary>
        private static LogzIoTraceListener _cachedLogzIoTraceListener = new LogzIoTraceListener();
        private readonly ITraceSource<AnalyticJourneyId> _traceSource;

        public static void AppendListenerToSource(ITraceSource<AnalyticJourneyId> traceSource, Action<System.IO.Stream> uploadCallback)
        {
            // If the source has no LogzIo listener, both the cache and the callback stay as they
            // were.
            var appendListener = traceSource.Listeners().OfType<LogzIoTraceListener>().FirstOrDefault();
            if (appendListener != null)
            {
                _cachedLogzIoTraceListener = appendListener;
                _cachedLogzIoTraceListener?.SetUploadCallback(uploadCallback);
            }
        }

        public static void RemoveListenerFromSource(ITraceSource<AnalyticJourneyId> traceSource)
        {
            // This overwrites the cache even when no listener is found, leaving it null so that
            // later flushes are skipped by the null-conditional calls.
            _cachedLogzIoTraceListener = traceSource.Listeners().OfType<LogzIoTraceListener>().FirstOrDefault();
            if (_cachedLogzIoTraceListener != null)
            {
                traceSource.RemoveListener(_cachedLogzIoTraceListener);
            }
        }
        
        public ObrabexTraceSource(ITraceSource<AnalyticJourneyId> traceSource)
        {
            _traceSource = traceSource;
        }

        public IDisposable BeginScope<TState>(TState state)
        {
            return _traceSource.BeginScope(state);
        }

        public bool IsEnabled(TraceEventType logLevel)
        {
            return _traceSource.IsEnabled(logLevel);
        }

        public void Log<TState>(
            TraceEventType logLevel,
            int eventId,
            TState state,
            Exception exception,
            Func<TState, Exception, string> formatter)
        {
            _traceSource.Log(logLevel, eventId, state, exception, formatter);
            // The flush runs only after the inner source has logged, so it follows the entry just
            // written.
            _cachedLogzIoTraceListener?.Flush();
        }

        public string Name => _traceSource.Name;

        public bool IsEnabled(AnalyticJourneyId code)
        {
            return _traceSource.IsEnabled(code);
        }

        public void Trace(AnalyticJourneyId code, Func<object[]> arguments)
        {
            _traceSource.Trace(code, arguments);
            _cachedLogzIoTraceListener?.Flush();
        }

        public void Trace(AnalyticJourneyId code, params object[] arguments)
        {
            _traceSource.Trace(code, arguments);
            _cachedLogzIoTraceListener?.Flush();
        }

        public void Trace(TraceEventType etOverride, AnalyticJourneyId code, Func<object[]> arguments)
        {
            _traceSource.Trace(etOverride, code, arguments);
            _cachedLogzIoTraceListener?.Flush();
        }

        public void Trace(TraceEventType etOverride, AnalyticJourneyId code, params object[] arguments)
        {
            _traceSource.Trace(etOverride, code, arguments);
            _cachedLogzIoTraceListener?.Flush();
        }
    }
}
