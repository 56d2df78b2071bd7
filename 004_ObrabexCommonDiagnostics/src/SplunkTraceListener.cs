/*
 * Turns each trace event into one Splunk HTTP event collector JSON record, appends its UTF-8 bytes
 * to the base file cache, and forwards the normalized message to the base writer. Cached data is
 * later uploaded, either posted to the configured collector URL or handed to a callback. The init
 * method reads the attributes once, under a double-checked lock, before the first event is written
 * or the first upload runs. ToJson builds each record in a fixed order: time, the metadata tags,
 * the event object, and then the fields object.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Globalization;
using System;
using System.Runtime.InteropServices;

namespace Obrabex.Common.Diagnostics
{
    public class SplunkTraceListener : FileCacheTraceListener
    {
        /// <summary>
        /// Top-level metadata pairs (sourcetype, host and anything from splunkMetadata) that are
        /// copied into every record; the field stays null until init has finished.
        /// </summary>
        IDictionary<string, string> _tags;
        /// <summary>
        /// Parsed collector URL; it is only set when no upload callback exists at init time.
        /// </summary>
        Uri _listener;
        /// <summary>
        /// Authorization header value in the form "Splunk &lt;token&gt;"; it stays empty when the
        /// token is instead carried in the URL query.
        /// </summary>
        string _authorization;
        /// <summary>
        /// When this is set, init skips the URL and token checks and Upload passes the stream to it
        /// instead of posting.
        /// </summary>
        Action<Stream> _overrideUpload;

        public SplunkTraceListener() : this(null, null, string.Empty) { }
        public SplunkTraceListener(string fileName) : this(null, fileName, string.Empty) { }
        public SplunkTraceListener(string fileName, string name) : this(null, fileName, name) { }
        readonly object _lock = new object();
        static readonly DateTime s_epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        /// <summary>
        /// Replaced in init by the messageFieldPrefix attribute; the value "-" turns off copying
        /// message fields into the record.
        /// </summary>
        string _messageFieldPrefix = "_";

        public SplunkTraceListener(TextWriter writer, string filename, string name) 
            : base(writer, filename, name, ".splCache")
        {
        }

        /// <summary>
        /// The setter calls AssureNoInit first, because init reads this attribute only once.
        /// </summary>
        public string ListenerAddress { get => GetAttribute("splunkListener"); set { AssureNoInit(); Attributes["splunkListener"] = value; } }

        void init()
        {
            if (_tags != null)
                return;
            lock (_lock)
            {
                if (_tags != null)
                    return;

                if (_overrideUpload == null)
                {
                    if (!Uri.TryCreate(GetAttribute("splunkListener"), UriKind.Absolute, out _listener) || !_listener.Scheme.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                        throw new InvalidOperationException("splunkListener attribute is not specified or is invalid. Must contain complete Splunk Http event collector URL");
                    _authorization = GetAttribute("splunkToken");
                    if (string.IsNullOrWhiteSpace(_authorization))
                    {
                        if (!_listener.Query.Contains("token="))
                            throw new InvalidOperationException("splunkToken attribute is not specified");
                    }
                    else
                    {
                        _authorization = "Splunk " + _authorization;
                    }
                }
                // The metadata string is expanded against the current UTC time and then split on
                // '|' or ';'. For example, "index=main;sourcetype:app" yields index=main and
                // sourcetype=app.
                var parts = SharedWriter.ExpandName(GetAttribute("splunkMetadata") ?? string.Empty, DateTime.UtcNow, false).Split('|', ';');
                var nameToValue = new Dictionary<string, string>();

                _messageFieldPrefix = GetAttribute("messageFieldPrefix") ?? "_";
                foreach (var field in parts)
                {
                    if (string.IsNullOrEmpty(field))
                        continue;
                    // Splits only at the first '=' or ':', so a value may itself contain these
                    // characters. A bare name maps to an empty value, and a repeated name keeps
                    // its last value.
                    var kv = field.Split(new char[] { '=', ':' }, 2);
                    if (kv.Length == 1)
                        nameToValue[kv[0]] = "";
                    else
                        nameToValue[kv[0]] = kv[1];
                }
                if (!nameToValue.ContainsKey("sourcetype"))
                    nameToValue["sourcetype"] = "_json";
                if (!nameToValue.ContainsKey("host"))
                    nameToValue["host"] = Environment.MachineName;
                // These checks run after the defaults are applied, so "host=-" or "sourcetype=-"
                // removes the key and it is not sent at all.
                if (nameToValue.TryGetValue("sourcetype", out var v) && v == "-")
                    nameToValue.Remove("sourcetype");
                if (nameToValue.TryGetValue("host", out v) && v == "-")
                    nameToValue.Remove("host");
                // _tags is assigned last, after the file cache, since its non-null value is what
                // tells other threads that init has finished.
                CreateFileCache();
                _tags = nameToValue;
            }
        }

        /// <summary>
        /// Setting the callback before the first event or upload lets init skip URL validation.
        /// Upload checks the callback again on every call.
        /// </summary>
        public void SetUploadCallback(Action<Stream> overrideUpload)
        {
            _overrideUpload = overrideUpload;
        }

        /// <summary>
        /// Posts the cached events to the Splunk HTTP event collector, or hands them to the upload callback.
        /// </summary>
        protected override void Upload(Stream stream)
        {
            // init must run first so that _listener and _authorization are filled in before they
            // are read.
            init();
            if (_overrideUpload != null)
            {
                _overrideUpload(stream);
                return;
            }

            // The whole stream is copied into memory. The four-argument Upload overload then
            // receives the stream, the client carrying the JSON content type and any authorization
            // header, the URL, and the copied bytes.
            using (var ms = new MemoryStream())
            using (var wc = new System.Net.WebClient())
            {
                stream.CopyTo(ms);
                wc.Headers[System.Net.HttpRequestHeader.ContentType] = "application/json";
                if (!string.IsNullOrEmpty(_authorization))
                    wc.Headers[System.Net.HttpRequestHeader.Authorization] = _authorization;
                Upload(stream, wc, _listener, ms.ToArray());
            }
        }

        protected override string[] GetSupportedAttributes()
        {

            // A null result from the base is treated as empty, and the HashSet drops any duplicate
            // names.
            var attr = new HashSet<string>(base.GetSupportedAttributes() ?? Array.Empty<string>());
            attr.UnionWith(new string[] { "splunkMetadata", "splunkListener", "splunkToken", "messageFieldPrefix" });
            return attr.ToArray();
        }

        public string ToJson(DateTime dt, string source, TraceEventType eventType, int id, string message, bool hasFields, int processId, string threadId)
        {
            // Seconds since the Unix epoch in UTC, with three decimals in invariant culture; a
            // time 1.5 s after the epoch gives "1.500".
            var ts = ((dt.ToUniversalTime()) - s_epoch).TotalSeconds.ToString("#.000", System.Globalization.CultureInfo.InvariantCulture);
            return ToJson(ts, source, eventType, id, message, hasFields, processId, threadId);
        }

        public string ToJson(TraceEventCache cache, string source, TraceEventType eventType, int id, string message, bool hasFields, int processId, string threadId)
        {
            var ts = ((cache.DateTime.ToUniversalTime()) - s_epoch).TotalSeconds.ToString("#.000", System.Globalization.CultureInfo.InvariantCulture);
            return ToJson(ts, source, eventType, id, message, hasFields, processId, threadId);
        }

        /// <summary>
        /// Produces a record such as
        /// {"time":"...","host":"...","event":{"message":"...","severity":"Warning","id":5},"fields":{...}}.
        /// The severity is the enum name. Values are escaped with a limit of 32000 and keys with
        /// -1.
        /// </summary>
        public string ToJson(string timestamp, string source, TraceEventType eventType, int id, string message, bool hasFields, int processId, string threadId)
        {
            init();
            var sb = new StringBuilder();
            sb.AppendFormat("{{\"time\":\"{0}\"", timestamp);

            foreach (var f in _tags)
            {
                sb.AppendFormat(",\"{0}\":\"{1}\"", JsonEscape(f.Key, -1), JsonEscape(f.Value, 32000));
            }
            sb.AppendFormat(CultureInfo.InvariantCulture, ",\"event\":{{\"message\":\"{0}\",\"severity\":\"{1}\",\"id\":{2}}}", JsonEscape(message, 32000), eventType, id);
            // Fields are collected in this order: src, pid/tid (controlled by TraceOutputOptions),
            // the extra options, then message fields, then application fields.
            var fields = new Dictionary<string, string>();
            fields["src"] = source;
            if ((this.TraceOutputOptions & TraceOptions.ProcessId) != 0)
                fields["pid"] = processId.ToString(CultureInfo.InvariantCulture);
            if ((this.TraceOutputOptions & TraceOptions.ThreadId) != 0)
                fields["tid"] = threadId;
            if (ExtraOptions.HasFlag(ReadableTraceOutputOptions.RequestId))
            {
                var f = LogicalFlow.LastOrDefault<LogicalFlowRequest>();
                if (f?.Name != null)
                    fields["rid"] = f.Name;
            }
            if (ExtraOptions.HasFlag(ReadableTraceOutputOptions.Host))
                fields["host"] = HostName;
            if (ExtraOptions.HasFlag(ReadableTraceOutputOptions.AppDomainId))
                fields["aid"] = AppDomain.CurrentDomain.Id.ToString("x8");
            if (ExtraOptions.HasFlag(ReadableTraceOutputOptions.AppDomainFriendlyName))
                fields["afn"] = AppDomain.CurrentDomain.FriendlyName;
            // Each message field key has spaces and no-break spaces turned into '_', gets the
            // prefix added, and is lowercased. With prefix "_", the key "User Name" becomes
            // "_user_name". An empty key becomes the prefix itself, or "default" when the prefix
            // is empty. Keys that already exist are not overwritten.
            if (hasFields && _messageFieldPrefix != "-")
            {
                var pairs = LogEvent.Parse(message, true, out var eventId);
                if (pairs.Count > 0)
                {
                    foreach (var f in pairs)
                    {
                        var n = f.Key.Replace("\u00a0", "_").Replace(" ", "_");
                        if (n == "")
                        {
                            n = _messageFieldPrefix;
                            if (string.IsNullOrEmpty(n))
                                n = "default";
                        }
                        else
                        {
                            n = _messageFieldPrefix + n;
                        }
                        n = n.ToLowerInvariant();
                        if (!fields.ContainsKey(n))
                            fields[n] = f.Value;
                    }
                }
            }
            // These keys are assigned without a ContainsKey check, so they overwrite any earlier
            // entry with exactly the same name.
            var app = LogicalFlow.LastOrDefault<LogicalFlowApplication>() ?? LogicalFlowApplication.Default;
            if (app != null)
            {
                if (app.RoleName != null)
                    fields["cloud.roleName"] = app.RoleName;
                if (app.RoleInstance != null)
                    fields["cloud.roleInstance"] = app.RoleInstance;
                if (app.NodeName != null)
                    fields["cloud.nodeName"] = app.NodeName;
                if (app.Version != null)
                    fields["application.ver"] = app.Version;
            }
            sb.Append(",\"fields\":{");
            var first = true;
            foreach (var f in fields)
            {
                if (first)
                    first = false;
                else
                    sb.Append(",");
                sb.AppendFormat("\"{0}\":\"{1}\"", JsonEscape(f.Key, -1), JsonEscape(f.Value, 32000));
            }
            sb.Append("}");


            sb.Append("}\n"); // Splunk requires trailing \n
            return sb.ToString();

        }

        /// <summary>
        /// The message is normalized according to whether its format attribute declares fields. The
        /// same normalized text goes both into the JSON record and to the base listener.
        /// </summary>
        protected override void InternalWriteEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string messageOriginal)
        {
            init();
            var hasFields = (TraceEventFormatAttribute.FindAssociatedAttribute(messageOriginal)?.HasFields) ?? false;
            var message = NormalizeMessage(messageOriginal, hasFields);
            var extra = ToJson(eventCache.DateTime, source, eventType, id, message, hasFields, eventCache.ProcessId, eventCache.ThreadId);
            AppendEvent(eventCache.DateTime, id, message, Encoding.UTF8.GetBytes(extra));
            base.InternalWriteEvent(eventCache, source, eventType, id, message);
        }

    }
}
