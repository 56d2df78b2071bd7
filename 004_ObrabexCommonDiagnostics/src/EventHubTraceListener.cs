using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;

using System.Globalization;


namespace Obrabex.Common.Diagnostics
{
    /// <summary>
    /// A <see cref="FileCacheTraceListener"/> which sends the events in JSON format to Event Hub.
    /// </summary>
    public partial class EventHubTraceListener : FileCacheTraceListener
    {
        private IDictionary<string, string> _tags;
        private Uri _listener;
        private string _keyName;
        private string _key;
        private readonly object _lock = new object();
        private string _messageFieldPrefix = "_";
        private IDictionary<string, string> _properties;

        /// <summary>
        /// Initializes a new instance of the <see cref="EventHubTraceListener"/> class.
        /// </summary>
        public EventHubTraceListener() : this(null, null, String.Empty) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="EventHubTraceListener"/> class.
        /// </summary>
        /// <param name="fileName">The cache file name.</param>
        public EventHubTraceListener(string fileName) : this(null, fileName, String.Empty) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="EventHubTraceListener"/> class.
        /// </summary>
        /// <param name="fileName">The cache file name.</param>
        /// <param name="name">Name</param>
        public EventHubTraceListener(string fileName, string name) : this(null, fileName, name) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="EventHubTraceListener" /> class.
        /// </summary>
        /// <param name="writer">The write.</param>
        /// <param name="filename">The filename.</param>
        /// <param name="name">The name.</param>
        public EventHubTraceListener(TextWriter writer, string filename, string name) : base(writer, filename, name, ".ehCache") { }

        /// <summary>
        /// Gets or sets the Event Hub connection string. It must contain the SharedAccessKeyName, SharedAccessKey,
        /// Endpoint and EntityPath parameters.
        /// </summary>
        /// <value>
        /// The connection string.
        /// </value>
        public string ConnectionString
        {
            get
            {
                return GetAttribute("ehConnectionString");
            }
            set
            {
                AssureNoInit();
                Attributes["ehConnectionString"] = value;
            }
        }

        // The init method... causes all the atrributes to be read and settings locked-in.
        private void init()
        {
            // Double-checked init: _tags is assigned last, after every setting and the file cache,
            // so once a reader sees _tags non-null the rest is filled in. Moving the _tags
            // assignment earlier would let other threads skip the lock and read half-initialised
            // state.
            if (_tags != null) return;
            lock (_lock)
            {
                // Repeat the check under the lock so only one thread parses settings and creates
                // the file cache.
                if (_tags != null) return;

                var cs = GetAttribute("ehConnectionString");
                if (String.IsNullOrEmpty(cs))
                    throw new InvalidOperationException("EhConnectionString attribute is not specified or is invalid. Must contain complete connection string.");

                // Each ';'-separated part splits at its first '=' only, so a key value holding '='
                // (base64 padding) stays whole. Keys are matched case-insensitively, a part
                // without '=' throws, and a duplicate key makes ToDictionary throw as well.
                var dx = cs.Split(';').Select(x => x.Split(new[] { '=' }, 2)).ToDictionary(
                                   x => x[0], x =>
                                   {
                                       if (x.Length != 2) throw new ArgumentException("Invalid Event Hub connection string");
                                       return x[1];
                                   }, StringComparer.OrdinalIgnoreCase);

                string sau;
                if (!dx.TryGetValue("SharedAccessKeyName", out _keyName) || !dx.TryGetValue("SharedAccessKey", out _key) ||
                    !dx.TryGetValue("Endpoint", out sau) || !dx.TryGetValue("EntityPath", out string path))
                    throw new ArgumentException(
                        "Invalid Event Hub connection string. Must contain SharedAccessKeyName, SharedAccessKey, EntityPath and Endpoint parameters");

                var sa = new System.UriBuilder(new Uri(new Uri(sau), path + "/messages?timeout=60&api-version=2014-01")) { Scheme = "https" };
                _listener = sa.Uri;


                // "-" turns off field extraction in ToJson; an empty prefix is allowed and gives
                // unprefixed field names.
                _messageFieldPrefix = GetAttribute("messageFieldPrefix") ?? "_";
                var tags = parseTags(SharedWriter.ExpandName(GetAttribute("ehTags") ?? String.Empty, DateTime.UtcNow));
                _properties = parseTags(SharedWriter.ExpandName(GetAttribute("ehProperties") ?? String.Empty, DateTime.UtcNow));
                // Runs after every setting is read and before _tags is set, so a failure leaves
                // _tags null and the next call tries init again.
                CreateFileCache(500000); // Use a larger log file before forcing writing to it.
                _tags = tags;
            }
        }

        /// <summary>
        /// Pairs are separated by '|' or ';' and split at the first '=' or ':'. "a=1|b:2;c" gives
        /// {a:"1", b:"2", c:""}. Empty entries are skipped, a repeated key keeps its last value,
        /// and null input gives an empty map.
        /// </summary>
        private IDictionary<String, String> parseTags(String t)
        {
            var dx = new Dictionary<string, string>();
            if (t != null)
            {
                foreach (string s in t.Split('|', ';'))
                {
                    if (!String.IsNullOrEmpty(s))
                    {
                        var r = s.Split(new[] { '=', ':' }, 2);
                        if (r.Length == 1)
                            dx[r[0]] = "";
                        else
                            dx[r[0]] = r[1];
                    }
                }
            }
            return dx;
        }

        /// <summary>
        /// Builds a shared-access signature valid for 30 minutes. The signed text is the
        /// URL-encoded resource URI, a newline, then the expiry in Unix seconds; the HMAC-SHA256
        /// key is the UTF-8 bytes of the key string, taken as given without base64 decoding.
        /// </summary>
        private static string createToken(string resourceUri, string keyName, string key)
        {
            string sharedAccessSignature;
            string expiry;
            DateTimeOffset fromMinutes = DateTimeOffset.UtcNow;
            fromMinutes = fromMinutes.AddMinutes(30.0);
            expiry = fromMinutes.ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture);
            string stringToSign = WebUtility.UrlEncode(resourceUri) + "\n" + expiry;
            using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(key)))
            {
                var signature = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(stringToSign)));
                // Invariant culture keeps the expiry digits free of locale formatting; sr and sig
                // are URL-encoded again because base64 can contain '+', '/' and '='.
                return String.Format(CultureInfo.InvariantCulture, "SharedAccessSignature sr={0}&sig={1}&se={2}&skn={3}",
                    WebUtility.UrlEncode(resourceUri), WebUtility.UrlEncode(signature), expiry, keyName);
            }
        }

        /// <summary>
        /// Uploads the cached events as JSON arrays.
        /// </summary>
        /// <param name="stream">The stream holding the cached events, one per line.</param>
        protected override void Upload(Stream stream)
        {
            init();

            // leaveOpen is true on the reader, the writers and the buffer, because stream belongs
            // to the caller and is also handed to flush.
            using (var reader = new StreamReader(stream, Encoding.UTF8, false, 65536, true))
            using (var ms = new MemoryStream(65536))
            {
                bool first = true;
                using (var textWriter = new StreamWriter(ms, new UTF8Encoding(false), 4096, true))
                {
                    textWriter.Write("[");
                    string s;
                    while ((s = reader.ReadLine()) != null)
                    {
                        // Only lines starting with '{' are taken as cached events; other lines are
                        // skipped but still counted toward the size check.
                        if (s.StartsWith("{", StringComparison.OrdinalIgnoreCase))
                        {
                            if (!first)
                                textWriter.Write(",\n");
                            else
                                first = false;

                            textWriter.Write(s);
                        }
                        // Once the buffer passes 700000 bytes the batch is closed with ']' and
                        // sent. A single line larger than that still goes out in its own batch,
                        // since the check runs after the write.
                        if (ms.Length > 700000) // Flush every ~700k 
                        {
                            // The StreamWriter has to flush before ']' goes straight into ms, or
                            // the buffered text would end up after the bracket.
                            textWriter.Flush();
                            ms.WriteByte((byte)']');
                            flush(ms, stream);
                            ms.Position = 0;
                            ms.SetLength(0);
                            // This "[" stays in the writer buffer until the writer is disposed.
                            // When no event follows, first stays true and the lone "[" is never
                            // sent.
                            textWriter.Write("[");
                            first = true;
                        }
                    }
                }

                if (!first)
                {
                    ms.WriteByte((byte)']');
                    flush(ms, stream);
                }
            }
        }

        /// <summary>
        /// Sends one JSON array batch to the Event Hub REST endpoint with a fresh SAS token.
        /// </summary>
        private void flush(MemoryStream ms, Stream original)
        {
            using (var wc = new WebClient())
            {
                wc.Headers[HttpRequestHeader.ContentType] = "application/vnd.microsoft.servicebus.json";
                wc.Headers[HttpRequestHeader.Authorization] = createToken(_listener.GetLeftPart(UriPartial.Path), _keyName, _key);
                Upload(original, wc, _listener, ms.ToArray());
            }
        }

        /// <summary>
        /// Gets the supported attributes.
        /// </summary>
        /// <returns>
        /// An array of the attributes that are supported.
        /// </returns>
        protected override string[] GetSupportedAttributes()
        {
            // A set, so attributes declared by the base as well are listed once; a null from the
            // base counts as empty.
            var hs = new HashSet<String>(base.GetSupportedAttributes() ?? Array.Empty<String>());
            hs.UnionWith(new[] { "ehConnectionString", "ehTags", "ehProperties", "messageFieldPrefix" });
            return hs.ToArray();
        }


        /// <summary>
        /// Converts an event to JSON.
        /// </summary>
        /// <param name="dt">The date.</param>
        /// <param name="source">The source.</param>
        /// <param name="eventType">Type of the event.</param>
        /// <param name="id">The identifier.</param>
        /// <param name="message">The message.</param>
        /// <param name="hasFields">set to true if this method should parse and extract the data fields.</param>
        /// <param name="processId">The process id.</param>
        /// <param name="threadId">The thread id.</param>
        /// <returns>JSON message to be sent to Event Hub.</returns>
        public string ToJson(DateTime dt, string source, TraceEventType eventType, int id, string message, bool hasFields, int processId,
                             string threadId)
        {
            var timestamp = TimeFormatter.FormatTime(dt, 7, false);
            return ToJson(timestamp, source, eventType, id, message, hasFields, processId, threadId);
        }

        /// <summary>
        /// Converts an event to JSON.
        /// </summary>
        /// <param name="cache">The cache.</param>
        /// <param name="source">The source.</param>
        /// <param name="eventType">Type of the event.</param>
        /// <param name="id">The identifier.</param>
        /// <param name="message">The message.</param>
        /// <param name="hasFields">set to true if this method should parse and extract the data fields.</param>
        /// <param name="processId">The process id.</param>
        /// <param name="threadId">The thread id.</param>
        /// <returns>JSON message to be sent to Event Hub.</returns>
        public string ToJson(TraceEventCache cache, string source, TraceEventType eventType, int id, string message, bool hasFields, int processId,
                             string threadId)
        {
            var timestamp = TimeFormatter.FormatTime(cache, 7, false);
            return ToJson(timestamp, source, eventType, id, message, hasFields, processId, threadId);
        }

        /// <summary>
        /// Converts an event to JSON.
        /// </summary>
        /// <param name="timestamp">The timestamp.</param>
        /// <param name="source">The source.</param>
        /// <param name="eventType">Type of the event.</param>
        /// <param name="id">The identifier.</param>
        /// <param name="message">The message.</param>
        /// <param name="hasFields">set to true if this method should parse and extract the data fields.</param>
        /// <param name="processId">The process id.</param>
        /// <param name="threadId">The thread id.</param>
        /// <returns>JSON message to be sent to Event Hub.</returns>
        public string ToJson(String timestamp, string source, TraceEventType eventType, int id, string message, bool hasFields, int processId,
                             string threadId)
        {
            init();
            var json = new StringBuilder();

            // Per-event copy, so request, app-domain, field and application tags never change the
            // shared configured tags.
            var tags = new Dictionary<String, String>(_tags);

            // timestamp is already a string here, so the "o" format has no effect; the text is
            // inserted unchanged.
            json.AppendFormat("{{\"@timestamp\":\"{0:o}\"", timestamp);

            json.AppendFormat(CultureInfo.InvariantCulture,
                ",\"message\":\"{0}\",\"severity\":\"{1}\",\"severityLevel\":{2},\"id\":{3},\"src\":\"{4}\"",
                JsonEscape(message, 32000), eventType, (int)eventType, id, JsonEscape(source, -1));

            if ((TraceOutputOptions & TraceOptions.ProcessId) != 0)
                json.AppendFormat(CultureInfo.InvariantCulture, @",""pid"":{0}", processId.ToString(CultureInfo.InvariantCulture));

            if ((TraceOutputOptions & TraceOptions.ThreadId) != 0)
                json.AppendFormat(CultureInfo.InvariantCulture, @",""tid"":{0}", threadId);

            if (ExtraOptions.HasFlag(ReadableTraceOutputOptions.RequestId))
            {
                var app = LogicalFlow.LastOrDefault<LogicalFlowRequest>();

                if (app?.Name != null) tags["rid"] = app.Name;
            }

            if (ExtraOptions.HasFlag(ReadableTraceOutputOptions.AppDomainId))
                tags["aid"] = AppDomain.CurrentDomain.Id.ToString("x8");
            if (ExtraOptions.HasFlag(ReadableTraceOutputOptions.AppDomainFriendlyName))
                tags["afn"] = AppDomain.CurrentDomain.FriendlyName;

            // Split message fields into their own fields prefixed by _.
            if (hasFields && _messageFieldPrefix != "-")
            {
                string keep;
                var fields = LogEvent.Parse(message, true, out keep);
                if (fields.Count > 0)
                {
                    foreach (var kk in fields)
                    {
                        var k = kk.Key.Replace('\u00A0', '_').Replace(" ", "_");
                        if (k == "")
                        {
                            // An empty field name becomes the prefix alone, or "default" when the
                            // prefix is empty, so no key is ever "".
                            k = _messageFieldPrefix;
                            if (String.IsNullOrEmpty(k)) k = "default";
                        }
                        else
                            k = _messageFieldPrefix + k;
                        var kl = k.ToLowerInvariant();
                        // Configured tags and the rid/aid/afn tags take precedence over fields
                        // parsed from the message. Keys are lowercased, so fields that differ only
                        // in case collapse into the first one seen.
                        if (!tags.ContainsKey(kl)) tags[kl] = kk.Value;
                    }
                }
            }

            // The application context set last overrides any configured tag with the same cloud.*
            // or application.ver name.
            var la = LogicalFlow.LastOrDefault<LogicalFlowApplication>() ?? LogicalFlowApplication.Default;
            if (la != null)
            {
                if (la.RoleName != null) tags["cloud.roleName"] = la.RoleName;
                if (la.RoleInstance != null) tags["cloud.roleInstance"] = la.RoleInstance;
                if (la.NodeName != null) tags["cloud.nodeName"] = la.NodeName;

                if (la.Version != null) tags["application.ver"] = la.Version;
            }

            foreach (var kv in tags)
            {
                json.AppendFormat(",\"{0}\":\"{1}\"", JsonEscape(kv.Key, -1), JsonEscape(kv.Value, 32000));
            }

            json.Append("}\n");


            // The event JSON is placed as an escaped string in "Body", beside optional
            // "UserProperties", the envelope form one batch line carries.
            var message2 = new StringBuilder(json.Length + 100);
            message2.Append("{\"Body\":\"");
            message2.Append(JsonEscape(json.ToString(), -1));
            message2.Append("\"");

            if (_properties.Count > 0)
            {
                message2.Append(",\"UserProperties\":{");
                var first = true;
                foreach (var kv in _properties)
                {
                    if (first)
                        first = false;
                    else
                        message2.Append(",");
                    message2.AppendFormat("\"{0}\":\"{1}\"", JsonEscape(kv.Key, -1), JsonEscape(kv.Value, 32000));
                }
                message2.Append("}");
            }

            message2.Append("}\n");
            return message2.ToString();
        }

        /// <summary>
        /// Core logging functionality. Called by listener when message needs to be logged.
        /// </summary>
        /// <param name="eventCache">The event cache.</param>
        /// <param name="source">The source.</param>
        /// <param name="eventType">Type of the event.</param>
        /// <param name="id">The identifier.</param>
        /// <param name="messageOriginal">The message.</param>
        protected override void InternalWriteEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id,
                                                   string messageOriginal)
        {
            init();
            var hasFields = TraceEventFormatAttribute.FindAssociatedAttribute(messageOriginal)?.HasFields == true;

            var message = NormalizeMessage(messageOriginal, hasFields);

            var jsonMessage = ToJson(eventCache.DateTime, source, eventType, id, message, hasFields, eventCache.ProcessId,
                                     eventCache.ThreadId);

            // Stored as UTF-8 bytes of the whole envelope line; Upload later joins these lines
            // into JSON arrays.
            AppendEvent(eventCache.DateTime, id, message, Encoding.UTF8.GetBytes(jsonMessage));

            base.InternalWriteEvent(eventCache, source, eventType, id, message);
        }

    }
}
