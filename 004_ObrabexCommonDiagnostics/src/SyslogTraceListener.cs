/*
 * Sends each trace event to a syslog server, then passes it on to the readable file output of the
 * base listener. Configuration comes from listener attributes, read once on first use into a
 * SyslogConnectionPool together with the facility and app name. FormatHeader builds the RFC5424 or
 * RFC3164 header from these values. InternalWriteEvent normalizes the message and sends it through
 * the pool. If the send fails, it logs the failure and still writes the event to the base writer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

namespace Obrabex.Common.Diagnostics
{
    /// <summary>
    /// Sends each event to a syslog server (udp://, tcp:// or TLS) through a <see cref="SyslogConnectionPool"/>,
    /// then writes it to the listener's writer like <see cref="ReadableTraceListener"/>.
    /// </summary>
    public class SyslogTraceListener : ReadableTraceListener
    {
        /// <summary>
        /// Guards the one-time creation of _pool and of the fields set along with it.
        /// </summary>
        private readonly object _lock = new object();
        private SyslogConnectionPool _pool;
        /// <summary>
        /// Set together with _pool in pool(), so these fields are only valid once pool() has run.
        /// </summary>
        private int _facility;
        private string _appName;

        public SyslogTraceListener() : this(TextWriter.Null, null, string.Empty) { }

        public SyslogTraceListener(string fileName) : base(fileName) { }

        public SyslogTraceListener(TextWriter writer, string fileName, string name) : base(writer ?? TextWriter.Null, name) { }

        protected override string[] GetSupportedAttributes()
        {
            // Adds the syslog attributes to those of the base listener; TraceListener only accepts
            // configuration attributes listed here.
            var set = new HashSet<string>(base.GetSupportedAttributes() ?? Array.Empty<string>());
            set.UnionWith(new[] { "syslogServer", "syslogFormat", "syslogFacility", "syslogAppName", "syslogMaxLength", "syslogOctetFraming",
                "syslogIgnoreSslErrors", "syslogTlsHost", "syslogClientCertificates" });
            return set.ToArray();
        }

        /// <summary>
        /// Reads the attributes once; a bad server URL or scheme throws here.
        /// </summary>
        private SyslogConnectionPool pool()
        {
            // Double-checked: the unlocked test is the fast path, and the locked one keeps two
            // threads from building two pools.
            if (_pool != null)
                return _pool;
            lock (_lock)
            {
                if (_pool != null)
                    return _pool;
                var config = new SyslogConfiguration();
                string tmp;
                if (!string.IsNullOrEmpty(tmp = GetAttribute("syslogServer")))
                    config.Server = new Uri(tmp);
                if (!string.IsNullOrEmpty(tmp = GetAttribute("syslogFormat")))
                    config.Format = (SyslogFormat)Enum.Parse(typeof(SyslogFormat), tmp, true);
                if (!string.IsNullOrEmpty(tmp = GetAttribute("syslogMaxLength")))
                    config.MaxLength = int.Parse(tmp, CultureInfo.InvariantCulture);
                // Only the text "true", in any case, switches these on; a missing or different
                // value leaves them off.
                config.OctetFraming = string.Equals(GetAttribute("syslogOctetFraming"), "true", StringComparison.OrdinalIgnoreCase);
                config.IgnoreSslErrors = string.Equals(GetAttribute("syslogIgnoreSslErrors"), "true", StringComparison.OrdinalIgnoreCase);
                config.TlsHost = GetAttribute("syslogTlsHost");
                if (!string.IsNullOrEmpty(tmp = GetAttribute("syslogClientCertificates")))
                    config.ClientCertificates = SyslogConnectionPool.FindCertificates(tmp);
                // Facility 1 is "user-level messages".
                _facility = int.TryParse(GetAttribute("syslogFacility"), NumberStyles.Integer, CultureInfo.InvariantCulture, out var f) ? f : 1;
                // Spaces become underscores because the header fields are separated by spaces.
                _appName = (GetAttribute("syslogAppName") ?? AppName).Replace(' ', '_');
                _pool = new SyslogConnectionPool(config);
                return _pool;
            }
        }

        private static int severity(TraceEventType eventType)
        {
            // Maps to syslog severities (2 critical, 3 error, 4 warning, 7 debug); every other
            // event type, such as Information, Start or Stop, becomes 6.
            switch (eventType)
            {
                case TraceEventType.Critical: return 2;
                case TraceEventType.Error: return 3;
                case TraceEventType.Warning: return 4;
                case TraceEventType.Verbose: return 7;
                default: return 6;
            }
        }

        /// <summary>
        /// RFC5424: "&lt;PRI&gt;1 TIMESTAMP HOST APP PID ID -"; RFC3164: "&lt;PRI&gt;Mmm dd HH:mm:ss HOST APP[PID]:".
        /// </summary>
        public string FormatHeader(TraceEventCache eventCache, TraceEventType eventType, int id)
        {
            var pool = this.pool();
            // PRI is facility × 8 + severity: the default facility 1 with an Error event gives
            // <11>.
            var pri = _facility * 8 + severity(eventType);
            var host = string.IsNullOrEmpty(HostName) ? "-" : HostName;
            if (pool.Config.Format == SyslogFormat.RFC5424)
                return string.Format(CultureInfo.InvariantCulture, "<{0}>1 {1} {2} {3} {4} {5} -",
                    pri, TimeFormatter.FormatTime(eventCache, TimeFormat.CommonFormat1), host, _appName, eventCache.ProcessId, id);
            // RFC3164 uses local time and pads the day to two characters, e.g. "Jan  5 08:03:09".
            var local = eventCache.DateTime.ToLocalTime();
            return string.Format(CultureInfo.InvariantCulture, "<{0}>{1:MMM} {2,2} {1:HH:mm:ss} {3} {4}[{5}]:",
                pri, local, local.Day, host, _appName, eventCache.ProcessId);
        }

        /// <summary>
        /// A failed send is reported through OnDebugOutput and does not stop the file output.
        /// </summary>
        protected override void InternalWriteEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string messageOriginal)
        {
            var hasFields = TraceEventFormatAttribute.FindAssociatedAttribute(messageOriginal)?.HasFields ?? false;
            var message = NormalizeMessage(messageOriginal, hasFields);
            var evt = new SyslogEvent { Header = FormatHeader(eventCache, eventType, id), Msg = source + ": " + message };
            try
            {
                // _pool is set by this point because FormatHeader called pool() while building
                // evt.
                _pool.RunWithConnection(c => c.Write(evt), CancellationToken.None);
            }
            catch (Exception ex)
            {
                Debug("Syslog send failed: [" + SquareTraceConvertor.FormatException(ex, false) + "]");
            }
            // The base receives the normalized message, not messageOriginal, and runs whether or
            // not the send succeeded.
            base.InternalWriteEvent(eventCache, source, eventType, id, message);
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes the pool only if it was created.
            if (disposing)
                _pool?.Dispose();
            base.Dispose(disposing);
        }
    }
}
