/*
 * Adds a fixed prefix to each message and passes it to a wrapped TraceSourceEx, which checks
 * levels and writes. Each trace method carries Conditional("TRACE"), so calls to it are dropped
 * from callers compiled without that symbol.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace Obrabex.Common.Diagnostics
{
    public class TracerWithPrefix
    {
        private TraceSourceEx _traceSource;
        private string _prefix = string.Empty;
        
        public TracerWithPrefix(TraceSourceEx traceSource, string prefix)
        {
            // A null prefix becomes empty, so the concatenations below then add nothing.
            _prefix = prefix ?? string.Empty;
            _traceSource = traceSource;
        }
        
        [Conditional("TRACE")]        
        public void TraceVerbose(string format)
        {
            _traceSource.TraceVerbose(_prefix + format);
        }

        [Conditional("TRACE"), StringFormatMethod("format")]
        public void TraceVerbose(string format, params object[] parameters)
        {
            // The prefix joins the format string before formatting, so any braces in it are read
            // as format items too.
            _traceSource.TraceVerbose(_prefix + format, parameters);
        }
        
        [Conditional("TRACE")]        
        public void TraceInformation(string format)
        {
            _traceSource.TraceInformation(_prefix + format);
        }
        
        [Conditional("TRACE"), StringFormatMethod("format")]
        public void TraceInformation(string format, params object[] parameters)
        {
            _traceSource.TraceInformation(_prefix + format, parameters);
        }
        
        [Conditional("TRACE")]
        public void Trace<EventCode>(EventCode code, params object[] arguments)
            where EventCode : struct
        {
            // The code and arguments are formatted first and the prefix added afterwards, so the
            // prefix is never parsed as a format.
            var formattedFull = _prefix + _traceSource.Format(code, arguments);
            _traceSource.TraceLine(code, formattedFull);
        }
        
        [Conditional("TRACE")]
        public void TraceLine<EventCode>(EventCode code, string message)
            where EventCode: struct
        {
            _traceSource.TraceLine(code, _prefix + message);
        }
        
        /// <summary>
        /// These properties are not conditional, so callers can still use them in builds without
        /// TRACE.
        /// </summary>
        public bool IsInformation { get { return _traceSource.IsInformation; } }
        public bool IsVerbose { get { return _traceSource.IsVerbose; } }
        public bool IsEnabled { get { return _traceSource.IsEnabled(); } }
    }
}
