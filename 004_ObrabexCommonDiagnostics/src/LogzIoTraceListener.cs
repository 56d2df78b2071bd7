/*
 * Turns trace events into single-line JSON documents, stores them in the file cache of
 * FileCacheTraceListener, and uploads that cache to a configured listener URL or hands it to a
 * caller-supplied callback. Configuration comes from the logzListener, logzTags and
 * messageFieldPrefix attributes. init reads it once, lazily, and every write, serialisation and
 * upload calls init first. ToJson combines fixed fields, per-event options, fields parsed from the
 * message and application details with the configured tags. InternalWriteEvent builds the JSON,
 * appends it to the cache and then lets the base class write the message too.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Obrabex.Common.Diagnostics
{
    public class LogzIoTraceListener : FileCacheTraceListener
    {
        public LogzIoTraceListener() : this(null, null, string.Empty)
        { }
        public LogzIoTraceListener(string fileName) : this(null, fileName, string.Empty)
        { }
        public LogzIoTraceListener(string fileName, string name) : this(null, fileName, name)
        { }

        /// <summary>
        /// Guards the one-time setup in init; a non-null _tags marks that setup is done.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Replaced during init by the messageFieldPrefix attribute or by 'm_'; a value of '-'
        /// turns off copying message fields into the JSON.
        /// </summary>
        private string _messageFieldPrefix = "_";
        private IDictionary<string, string> _tags;
        private Uri _listener;
        /// <summary>
        /// When this is set before the first init, the listener URL is neither required nor
        /// checked.
        /// </summary>
        private Action<Stream> _overrideUpload;
        

        /// <summary>
        /// '.liCache' is passed to the base as the suffix of the cache.
        /// </summary>
        public LogzIoTraceListener(TextWriter writer, string filename, string name) : base(writer, filename, name, ".liCache")
        { }

        public string ListenerAddress
        {
            get { return GetAttribute("logzListener"); }
            set
            {
                // The address is read only once, in init, so a later change would have no effect;
                // AssureNoInit is called first.
                AssureNoInit();
                Attributes["logzListener"] = value;
            }
        }

        /// <summary>
        /// Double-checked: the unlocked test skips the lock once setup is done, and the second test
        /// keeps a thread that waited on the lock from repeating the setup.
        /// </summary>
        private void init()
        {
            if (_tags != null)
                return;
            lock (_lock)
            {
                if (_tags != null)
                    return;

                //UriKind.Absolute constraint in TryCreate to prevent relative Uris
                if (_overrideUpload == null && !Uri.TryCreate(GetAttribute("logzListener"), UriKind.Absolute, out _listener))
                    throw new InvalidOperationException("logzListener attribute is not specified or is invalid. Must contain complete Logz.IO listener URL with token.");

                // logzTags is expanded with the current UTC time and split on '|' or ';' into
                // entries such as 'env=prod' or 'team:core'. Each entry splits at its first '=' or
                // ':', an entry without either gets an empty value, and a repeated key keeps its
                // last value.
                string[] fields = SharedWriter.ExpandName((GetAttribute("logzTags") ?? string.Empty), DateTime.UtcNow).Split(new char[] { '|', ';' });
                
				Dictionary<string, string> tags = new Dictionary<string, string>();
                
				_messageFieldPrefix = GetAttribute("messageFieldPrefix") ?? "m_";

                foreach (string field in fields)
				{
					if (!string.IsNullOrEmpty(field))
					{
						string[] kv = field.Split(new char[] { '=', ':' }, 2);
						if (kv.Length == 1)
							tags[kv[0]] = "";
						else
							tags[kv[0]] = kv[1];
					}
				}
				_tags = tags;
				// The file cache is created as the last setup step, after the tags are ready.
				CreateFileCache();
			}
        }

        /// <summary>
        /// Must be called before the first event or upload, or the URL check in init still runs.
        /// </summary>
        public void SetUploadCallback(Action<Stream> overrideUpload)
        {
            _overrideUpload = overrideUpload;
        }

        /// <summary>
        /// Posts the cached JSON lines to the Logz.io bulk listener, or hands them to the upload callback.
        /// </summary>
        protected override void Upload(Stream stream)
        {
            // Without a callback, the cached stream is copied into memory and passed with a JSON
            // content type, together with the parsed listener URL, to the base Upload overload.
            init();
            if (_overrideUpload != null)
            {
                _overrideUpload(stream);
                return;
            }

            using (var ms = new MemoryStream())
            using (var wc = new System.Net.WebClient())
            {
                stream.CopyTo(ms);
                wc.Headers[System.Net.HttpRequestHeader.ContentType] = "application/json";
                Upload(stream, wc, _listener, ms.ToArray());
            }
        }

        protected override string[] GetSupportedAttributes()
        {
            // The HashSet drops names the base already lists; a null base list counts as empty.
            var attrs = new HashSet<string>(base.GetSupportedAttributes() ?? Array.Empty<string>());
            attrs.UnionWith(new string[] { "logzListener", "logzTags", "messageFieldPrefix" });
            return attrs.ToArray();
        }

        public string ToJson(DateTime dt, string source, TraceEventType eventType, int id, string message, bool hasFields, int processId, string threadId)
            => ToJson(TimeFormatter.FormatTime(dt, TimeFormat.CommonFormat1), source, eventType, id, message, hasFields, processId, threadId);
        public string ToJson(TraceEventCache cache, string source, TraceEventType eventType, int id, string message, bool hasFields, int processId, string threadId)
        {
            string timestamp = TimeFormatter.FormatTime(cache, TimeFormat.CommonFormat1);
            return ToJson(timestamp, source, eventType, id, message, hasFields, processId, threadId);
        }

        /// <summary>
        /// Builds one JSON object per event, ending in a newline, so cached events form
        /// newline-delimited JSON. The timestamp goes in unescaped, severity appears both as the
        /// enum name and as its number, and _tags is copied so per-event additions never reach the
        /// shared dictionary.
        /// </summary>
        public string ToJson(string timestamp, string source, TraceEventType eventType, int id, string message, bool hasFields, int processId, string threadId)
        {
            init();

            StringBuilder sbValues = new StringBuilder();
            Dictionary<string, string> m_tags = new Dictionary<string,string>(_tags);

            // field '@timestamp
            sbValues.AppendFormat("{{\"@timestamp\":\"{0}\"", timestamp);
           

            // fields message, severity, id and src
            sbValues.AppendFormat(CultureInfo.InvariantCulture,
                 ",\"message\":\"{0}\",\"severity\":\"{1}\",\"severityLevel\":{2},\"id\":{3},\"src\":\"{4}\"",
                 JsonEscape(message,32000), eventType, (int)eventType, id, JsonEscape(source));

            if ((TraceOutputOptions & TraceOptions.ProcessId) != 0)
                sbValues.AppendFormat(CultureInfo.InvariantCulture, ",\"pid\":{0}", processId.ToString(CultureInfo.InvariantCulture));


            if ((TraceOutputOptions & TraceOptions.ThreadId) != 0)
            {
                // A numeric thread id is written as a JSON number; anything else is written as a
                // quoted string.
                sbValues.AppendFormat(CultureInfo.InvariantCulture, ",\"tid\":{0}",
                long.TryParse(threadId, out long numTid) ? (object)numTid : "\"" + threadId + "\"");
            }

            if (ExtraOptions.HasFlag(ReadableTraceOutputOptions.RequestId))
            {
                LogicalFlowRequest request = LogicalFlow.LastOrDefault<LogicalFlowRequest>();
                if (request?.Name != null)
                    m_tags["rid"] = request.Name;
            }
            if (ExtraOptions.HasFlag(ReadableTraceOutputOptions.Host))
                m_tags["host"] = HostName;
            if (ExtraOptions.HasFlag(ReadableTraceOutputOptions.AppDomainId))
                m_tags["aid"] = AppDomain.CurrentDomain.Id.ToString("x8");
            if (ExtraOptions.HasFlag(ReadableTraceOutputOptions.AppDomainFriendlyName))
                m_tags["afn"] = AppDomain.CurrentDomain.FriendlyName;

            // Each message field becomes the prefix plus its key, with spaces and non-breaking
            // spaces turned into underscores, then lower-cased: with prefix m_, a field 'User Id'
            // becomes m_user_id. An empty key uses the bare prefix, and such fields never
            // overwrite a tag already present.
            if (hasFields && _messageFieldPrefix != "-")
            {
                LogFields fields = LogEvent.Parse(message, true, out _);

                if (fields.Count > 0)
                {
                    foreach (KeyValuePair<string, string> kv in fields)
                    {
                        string k = kv.Key.Replace("\u00A0", "_").Replace(" ", "_");
                        if (k == "")
                        {
                            k = _messageFieldPrefix;
                            if (string.IsNullOrEmpty(k))
                                k = "default";
                        }
                        else
                            k = _messageFieldPrefix + k;

                        string klower = k.ToLowerInvariant();
                        if (!m_tags.ContainsKey(klower))
                            m_tags[klower] = kv.Value;
                    }
                }
            }

            // Application role, instance, node and version always overwrite tags of the same name.
            LogicalFlowApplication application = LogicalFlow.LastOrDefault<LogicalFlowApplication>() ?? LogicalFlowApplication.Default;

            //overrideing with new LogicalFlow object if it exsist for LogicalFlowApplication
            if(application != null)
			{
				if (application.RoleName != null)
					m_tags["cloud.roleName"] = application.RoleName;
				if (application.RoleInstance != null)
					m_tags["cloud.roleInstance"] = application.RoleInstance;
				if (application.NodeName != null)
					m_tags["cloud.nodeName"] = application.NodeName;
				if (application.Version != null)
					m_tags["application.ver"] = application.Version;
			}

			// tag fields
			foreach (KeyValuePair<string, string> kv in m_tags)
                sbValues.AppendFormat(",\"{0}\":\"{1}\"", JsonEscape(kv.Key), JsonEscape(kv.Value,32000));

            sbValues.Append("}\n");
            return sbValues.ToString();
        }

        /// <summary>
        /// init runs first, so a missing or invalid listener address throws before anything is
        /// written. The message is normalised once, and the same text goes into the JSON, the cache
        /// entry and the base class write.
        /// </summary>
        protected override void InternalWriteEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string messageOriginal)
        {
            init();
            TraceEventFormatAttribute attr = TraceEventFormatAttribute.FindAssociatedAttribute(messageOriginal);
            bool hasFields = attr?.HasFields ?? false;
            string message = NormalizeMessage(messageOriginal, hasFields);

            string json = ToJson(eventCache.DateTime, source, eventType, id, message, hasFields, eventCache.ProcessId, eventCache.ThreadId);
            AppendEvent(eventCache.DateTime, id, message, Encoding.UTF8.GetBytes(json));
            base.InternalWriteEvent(eventCache, source, eventType, id, message);
        }
    }
}
