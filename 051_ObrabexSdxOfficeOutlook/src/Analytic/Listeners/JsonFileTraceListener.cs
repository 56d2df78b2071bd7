/*
 * Writes each trace event as one line of JSON to a file through a SharedWriter, bypassing the base
 * listener's own writer. InternalWriteEvent builds the object with a timestamp, the message, a
 * severity and optional process and thread ids. It then adds a properties object holding the event
 * id, the source, optional request and app domain values, and the key/value pairs LogEvent.Parse
 * finds in the message. Json escapes every string and can truncate it. Write hands each finished
 * line to the SharedWriter and marks one event as complete.
 */
using Obrabex.Common.Diagnostics;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;

namespace Obrabex.Sdx.Office.Outlook.Analytic.Listeners
{
    internal sealed class JsonFileTraceListener : ReadableTraceListener
    {
        private readonly SharedWriter _writer;

        /// <summary>
        /// TextWriter.Null means the base writer writes nothing, so all output goes through
        /// _writer.
        /// </summary>
        public JsonFileTraceListener(string fileName) : base(TextWriter.Null, string.Empty)
        {
            _writer = new SharedWriter(fileName, SharedWriterOptions.NeverSplit | SharedWriterOptions.FlushEveryEvent | SharedWriterOptions.AlwaysOpen);
        }

        protected override void InternalWriteEvent(
            TraceEventCache eventCache,
            string source,
            TraceEventType eventType,
            int id,
            string messageOriginal)
        {
            // 1. Flatten linefeeds of the input message
            string message = NormalizeMessage(messageOriginal, false);

            // 2. Build our JSON output string
            var finalMessage = new StringBuilder();
            // - Base time values
            // - severityLevel values are "Critical", "Error", "Warning", "Information", and "Verbose".
            string severity = eventType == TraceEventType.Critical ? "Critical" :
                                        eventType == TraceEventType.Error ? "Error" :
                                        eventType == TraceEventType.Warning ? "Warning" :
                                        eventType == TraceEventType.Information ? "Information" :
                                        eventType == TraceEventType.Verbose ? "Verbose" : TraceEventType.Verbose.ToString();

            // The "o" format gives a round-trip ISO 8601 timestamp, and the opening brace starts
            // the JSON object.
            finalMessage.AppendFormat("{{\"@timestamp\":\"{0:o}\"", eventCache.DateTime);
            finalMessage.AppendFormat(",\"message\":\"{0}\"," +
                                       "\"severityLevel\":\"{1}\"",
                                      Json(message, 32768), severity);
            // Process and thread ids are written as bare JSON numbers, and only when
            // TraceOutputOptions requests them.
            if ((TraceOutputOptions & TraceOptions.ProcessId) != 0)
                finalMessage.AppendFormat(CultureInfo.InvariantCulture, ",\"pid\":{0}", eventCache.ProcessId);
            if ((TraceOutputOptions & TraceOptions.ThreadId) != 0)
                finalMessage.AppendFormat(CultureInfo.InvariantCulture, ",\"tid\":{0}", eventCache.ThreadId);
            // - Gather properties
            var properties = new System.Collections.Generic.Dictionary<string, string>();

            if (ExtraOptions.HasFlag(ReadableTraceOutputOptions.RequestId))
            {
                var flow = LogicalFlow.LastOrDefault<LogicalFlowRequest>();
                if (flow?.Name != null)
                    properties["rid"] = flow.Name;
            }
            if (ExtraOptions.HasFlag(ReadableTraceOutputOptions.AppDomainId))
                properties["aid"] = AppDomain.CurrentDomain.Id.ToString("x8");
            if (ExtraOptions.HasFlag(ReadableTraceOutputOptions.AppDomainName))
                properties["afn"] = AppDomain.CurrentDomain.FriendlyName;
            // Opens the nested properties object, which the closing braces appended later
            // complete; the numeric id is written as a JSON string.
            finalMessage.AppendFormat(CultureInfo.InvariantCulture, ",\"properties\":{{\"id\":\"{0}\",\"src\":\"{1}\"", id, Json(source));

            // - Even more values extracted from the message itself 
            var logEvent = LogEvent.Parse(message, true, out var eventName);
            if (logEvent != null && logEvent.Count > 0)
            {
                foreach (var kv in logEvent)
                {
                    // Spaces and non-breaking spaces become underscores and an underscore is
                    // prefixed, so "user name" becomes "_user_name" and an empty key becomes "_".
                    // The prefix keeps these keys apart from rid, aid and afn.
                    string key = kv.Key.Replace("\u00A0", "_").Replace(" ", "_");
                    if (key == "")
                        key = "_";
                    else
                        key = "_" + key;
                    properties[key] = kv.Value;
                }
            }

            // Keys are lowercased when written and values are capped at 8192 characters.
            foreach (var kv in properties)
                finalMessage.AppendFormat(",\"{0}\":\"{1}\"", Json(kv.Key.ToLowerInvariant()), Json(kv.Value, 8192));

            // The first brace closes properties, the second the event object; the newline keeps
            // one object per line.
            finalMessage.Append("}}\n");

            // 3. Send to regular file writer
            Write(finalMessage.ToString());
        }

        /// <summary>
        /// Each Write counts as one finished event for the SharedWriter, which is set to flush on
        /// every event.
        /// </summary>
        public override void Write(string message)
        {
            _writer.Write(message);
            _writer.EventCompleted();
        }

        /// <summary>
        /// The length check runs after each appended character, so output stops just past
        /// maxLength. For maxLength 32768 the result is cut to 32765 characters plus "...", while a
        /// limit of 30 or less is cut hard with no marker.
        /// </summary>
        static string Json(string text, int maxLength = -1)
        {
            StringBuilder b = new StringBuilder(text.Length + 4);
            foreach (char c in text)
            {
                switch (c)
                {
                    case '\\':
                    case '"':
                        b.Append('\\');
                        b.Append(c);
                        break;
                    case '/':
                        b.Append('\\');
                        b.Append(c);
                        break;
                    case '\b':
                        b.Append("\\b");
                        break;
                    case '\t':
                        b.Append("\\t");
                        break;
                    case '\n':
                        b.Append("\\n");
                        break;
                    case '\f':
                        b.Append("\\f");
                        break;
                    case '\r':
                        b.Append("\\r");
                        break;
                    default:
                        // char.IsLetterOrDigit also accepts non-ASCII letters, so text such as "é"
                        // passes through unescaped.
                        if (Char.IsLetterOrDigit(c) || c == ' ' || c == '.' ||
                               c == '-' || c == '_' ||
                               c == ':' || c == '[' || c == ']' || c == '(' || c == ')' || c == '+' || c == '@' ||
                               c == '=' || c == ',' || c == ';')
                        {
                            b.Append(c);
                        }
                        else
                        {
                            if (c < 0x20 || c > 0x7e)
                            {
                                b.AppendFormat("\\u{0:x4}", (uint)c);
                            }
                            else
                            {
                                b.Append(c);
                            }
                        }
                        break;
                }
                if (maxLength > 0 && b.Length > maxLength)
                {
                    if (maxLength > 30)
                    {
                        b.Length = maxLength - 3;
                        b.Append("...");
                    }
                    else
                    {
                        b.Length = maxLength;
                    }

                    break;
                }
            }

            return b.ToString();
        }

        public override void Flush()
        {
            _writer.Flush();
        }

        public override void Close()
        {
            // The null-conditional guards against a null _writer.
            _writer?.Dispose();
        }
    }
}
