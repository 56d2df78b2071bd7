/*
 * Base trace listener that turns each trace event into one JSON line and passes it to a subclass
 * through AppendEvent. Formatted TraceEvent calls become plain messages, pass the Filter, then go
 * through TraceEventCore, which builds the record with ToJson. Each record starts from a copy of
 * Tags and adds fields chosen by the options: request id, host, app domain, fields parsed from the
 * message, and application info from LogicalFlow. Write, WriteLine, Fail and TraceData do nothing,
 * so only TraceEvent calls produce output.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;

namespace Obrabex.Common.Diagnostics
{
    public abstract class LogzIoBaseListener : TraceListener
    {
        /// <summary>
        /// Shared base fields copied into every record at each ToJson call; any option or
        /// application field with the same key replaces the tag value in that record.
        /// </summary>
        private readonly IDictionary<string, string> _tags = new Dictionary<string, string>();
        private readonly ReadableTraceOutputOptions _options;
        private readonly string _messageFieldPrefix;
        private readonly string _machineName;

        /// <summary>
        /// A messageFieldPrefix of "-" turns off message field extraction; hostName is used only
        /// when the Host flag is set.
        /// </summary>
        protected LogzIoBaseListener(string name, ReadableTraceOutputOptions options = ReadableTraceOutputOptions.Default, string messageFieldPrefix = "m_", string hostName = null)
            : base(name)
        {
            _options = options;
            _messageFieldPrefix = messageFieldPrefix;
            if ((options & ReadableTraceOutputOptions.Host) != 0)
            {
                // Stays null without the Host flag; ToJson reads it only under that same flag.
                _machineName = hostName ?? Environment.MachineName;
            }
        }

        public IDictionary<string, string> Tags => _tags;

        /// <summary>
        /// Receives the finished JSON line together with the raw time, id and message of the event.
        /// </summary>
        public abstract void AppendEvent(DateTime eventTime, int id, string message, string json);

        public string ToJson(DateTime dt, string source, TraceEventType eventType, int id, string message, bool hasFields, int processId, string threadId)
        {
            // Turns the DateTime into text with TimeFormatter, then builds the record through the
            // string overload.
            return ToJson(TimeFormatter.FormatTime(dt, 7, false), source, eventType, id, message, hasFields, processId, threadId);
        }

        public string ToJson(string timestamp, string source, TraceEventType eventType, int id, string message, bool hasFields, int processId, string threadId)
        {
            var json = new StringBuilder();
            // Working copy, so per-event fields never leak into the shared Tags dictionary.
            var allFields = new Dictionary<string, string>(_tags);
            json.AppendFormat("{{\"@timestamp\":\"{0}\"", timestamp);
            // Severity is written both by name and by number, e.g. Warning gives
            // "severity":"Warning","severityLevel":4; the message is escaped with a limit of 32000
            // and the source with -1.
            json.AppendFormat(CultureInfo.InvariantCulture, ",\"message\":\"{0}\",\"severity\":\"{1}\",\"severityLevel\":{2},\"id\":{3},\"src\":\"{4}\"",
                FileCacheTraceListener.JsonEscape(message, 32000),
                eventType,
                (int)eventType,
                id,
                FileCacheTraceListener.JsonEscape(source, -1));
            if ((this.TraceOutputOptions & TraceOptions.ProcessId) != 0)
            {
                json.AppendFormat(CultureInfo.InvariantCulture, ",\"pid\":{0}", processId.ToString(CultureInfo.InvariantCulture));
            }
            if ((this.TraceOutputOptions & TraceOptions.ThreadId) != 0)
            {
                long lParsedThreadId;
                // A numeric thread id is written as a JSON number ("12" becomes 12); any other id
                // is written as a quoted string.
                json.AppendFormat(CultureInfo.InvariantCulture, ",\"tid\":{0}",
                    long.TryParse(threadId, out lParsedThreadId) ? (object)lParsedThreadId : '\"' + threadId + '\"');
            }

            if (_options.HasFlag(ReadableTraceOutputOptions.RequestId))
            {
                // The most recent LogicalFlowRequest supplies "rid"; it is skipped when there is
                // none or it has no name.
                var req = LogicalFlow.LastOrDefault<LogicalFlowRequest>();
                if (req?.Name != null)
                {
                    allFields["rid"] = req.Name;
                }
            }

            if (_options.HasFlag(ReadableTraceOutputOptions.Host))
            {
                allFields["host"] = _machineName;
            }

            if (_options.HasFlag(ReadableTraceOutputOptions.AppDomainId))
            {
                allFields["aid"] = AppDomain.CurrentDomain.Id.ToString("x8");
            }

            if (_options.HasFlag(ReadableTraceOutputOptions.AppDomainFriendlyName))
            {
                allFields["afn"] = AppDomain.CurrentDomain.FriendlyName;
            }

            // Fields are parsed only when the caller found a field-bearing format for this message
            // and the prefix is not "-".
            if (hasFields && _messageFieldPrefix != "-")
            {
                var fields = LogEvent.Parse(message, true, out var underlyingMessage);
                if (fields.Count > 0)
                {
                    foreach (var kv in fields)
                    {
                        // Spaces and non-breaking spaces become underscores and the key is
                        // prefixed and lowercased, so "User Id" with prefix "m_" becomes
                        // "m_user_id". An empty key uses the prefix alone, or "default" when the
                        // prefix is empty. A key already present is not replaced, so tags, rid,
                        // host and earlier duplicates win.
                        string key = kv.Key.Replace('\u00a0', '_').Replace(' ', '_');
                        if (key == "")
                        {
                            key = _messageFieldPrefix;
                            if (string.IsNullOrEmpty(key))
                            {
                                key = "default";
                            }
                        }
                        else
                        {
                            key = _messageFieldPrefix + key;
                        }

                        var normalizedKey = key.ToLowerInvariant();
                        if (!allFields.ContainsKey(normalizedKey))
                        {
                            allFields[normalizedKey] = kv.Value;
                        }
                    }
                }
            }

            // Application fields are added last, so they replace any tag or message field with the
            // same key.
            var app = LogicalFlow.LastOrDefault<LogicalFlowApplication>() ?? LogicalFlowApplication.Default;
            if (app != null)
            {
                if (app.RoleName != null)
                {
                    allFields["cloud.roleName"] = app.RoleName;
                }
                if (app.RoleInstance != null)
                {
                    allFields["cloud.roleInstance"] = app.RoleInstance;
                }
                if (app.NodeName != null)
                {
                    allFields["cloud.nodeName"] = app.NodeName;
                }
                if (app.Version != null)
                {
                    allFields["application.ver"] = app.Version;
                }
            }
            // Every extra field is written as a quoted string, and the record ends with a newline.
            foreach (var kv in allFields)
            {
                json.AppendFormat(",\"{0}\":\"{1}\"", FileCacheTraceListener.JsonEscape(kv.Key, -1), FileCacheTraceListener.JsonEscape(kv.Value, 32000));
            }
            json.Append("}\n");
            return json.ToString();
        }

        /// <summary>
        /// The Fail, TraceData, Write and WriteLine overrides below discard their input.
        /// </summary>
        public override void Fail(string message)
        {
        }

        public override void Fail(string message, string detailMessage)
        {
        }

        public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, object data)
        {
        }

        public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, params object[] data)
        {
        }

        public override void Write(string message)
        {
        }

        public override void WriteLine(string message)
        {
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
        {
            // With null args the format text is used as the message as it is, without calling
            // string.Format.
            TraceEvent(eventCache, source, eventType, id, args == null ? format : string.Format(CultureInfo.InvariantCulture, format, args));
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            // The filter sees only the event identity, never the message data.
            if (this.Filter == null || this.Filter.ShouldTrace(eventCache, source, eventType, id, null, null, null, null))
            {
                // hasFields is false when no TraceEventFormatAttribute is found for the message.
                bool hasFields = TraceEventFormatAttribute.FindAssociatedAttribute(message)?.HasFields ?? false;
                TraceEventCore(eventCache.DateTime, source, eventType, id, message, hasFields, eventCache.ProcessId, eventCache.ThreadId);
            }
        }

        /// <summary>
        /// Virtual hook: builds the JSON line, then hands it to AppendEvent along with the raw
        /// values.
        /// </summary>
        public virtual void TraceEventCore(DateTime eventTime, string source, TraceEventType eventType, int id, string message, bool hasFields, int processId, string threadId)
        {
            string logEntry = ToJson(eventTime, source, eventType, id, message, hasFields, processId, threadId);
            AppendEvent(eventTime, id, message, logEntry);
        }

        /// <summary>
        /// Tells System.Diagnostics it may call this listener from several threads without locking.
        /// </summary>
        public override bool IsThreadSafe => true;
    }
}
