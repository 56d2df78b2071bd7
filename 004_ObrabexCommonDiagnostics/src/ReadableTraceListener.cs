/*
 * Trace listener that writes each event as a tab-separated prefix of optional fields followed by
 * the message, one output line per message line, and can also copy it to the debugger and the
 * console. Its behaviour comes from listener attributes (extraOptions, events, redactPattern,
 * redactPatternNot, fields), read on first use and cached. The TraceEvent and TraceData overloads
 * check the event id against configured ranges and the Filter, then reach InternalWriteEvent,
 * which builds text through FormatEventString and NormalizeMessage. Write buffers text until a
 * newline and WriteLine turns it into an Information event with id 0 under the application name.
 * Writers of type SharedWriter get EventCompleted after each event and deferred flushes.
 */
#pragma warning disable CA1031
namespace Obrabex.Common.Diagnostics
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Security.Principal;
    using System.Text;
    using System.Text.RegularExpressions;

    public class ReadableTraceListener : TextWriterTraceListener
    {
        public class DebugOutputArgs : EventArgs
        {
            public DateTime Time;

            public string Name;

            public string Message;

            public DebugOutputArgs(DateTime time, string name, string text)
            {
                this.Time = time;
                this.Name = name;
                this.Message = text;
            }

            /// <summary>
            /// Produces "[time type/name] message" with the time in UTC, the sender's type name
            /// (empty for a null sender) and the listener name; returns null for null args.
            /// </summary>
            public static string? Format(object? sender, DebugOutputArgs? args)
            {
                if (args != null)
                {
                    return string.Format("[{0:yyyy-MM-ddTHH:mm:ssZ} {1}/{2}] {3}", args.Time.ToUniversalTime(), sender?.GetType().Name, args.Name, args.Message);
                }

                return null;
            }
        }

        /// <summary>
        /// Static, so handlers receive Debug text from every instance; IsDebug is true while any
        /// handler is attached.
        /// </summary>
        public static event EventHandler<DebugOutputArgs> OnDebugOutput;

        private ReadableTraceOutputOptions? _extraOptions;

        private string? _appName;

        /// <summary>
        /// The two redaction patterns are compiled once, the first time a message with fields is
        /// normalised; _redactPatternSet records that the attributes were read even when both are
        /// absent.
        /// </summary>
        private Regex? _redactPattern;

        private Regex? _redactPatternNot;

        private bool _redactPatternSet;
        
        /// <summary>
        /// Parsed from the "fields" attribute on first use and appended to every event prefix.
        /// </summary>
        private List<KeyValuePair<string, string>>? _fields;

        /// <summary>
        /// Parsed from the "events" attribute on first use; later attribute changes are not picked
        /// up.
        /// </summary>
        private TraceEventRange[]? _ranges;

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern void OutputDebugString(string message);

        /// <summary>
        /// Falls back to "-" when the machine name cannot be read, so construction does not fail on
        /// it.
        /// </summary>
        private static string getMachineName()
        {
            try
            {
                return Environment.MachineName;
            }
            catch
            {
                return "-";
            }
        }

        private readonly object _locker = new object();

        /// <summary>
        /// Text from Write not yet ended by a newline; read and reset under _locker.
        /// </summary>
        private string _currentString = string.Empty;

        private readonly string _machineName = getMachineName();

        public ReadableTraceListener()
        {
        }

        /// <summary>
        /// Constructors taking a file name wrap it in a SharedWriter, which enables the deferred
        /// flushing in Flush and EventCompleted in InternalWriteEvent.
        /// </summary>
        public ReadableTraceListener(string fileName)
            : base(new SharedWriter(fileName, SharedWriterOptions.InitImmediately | SharedWriterOptions.RegisterFlushAll))
        {
        }

        public ReadableTraceListener(Stream stream, string name)
            : base(stream, name)
        {
        }

        public ReadableTraceListener(TextWriter writer, string name)
            : base(writer, name)
        {
        }

        public ReadableTraceListener(string fileName, string name)
            : base(new SharedWriter(fileName, SharedWriterOptions.InitImmediately | SharedWriterOptions.RegisterFlushAll), name)
        {
        }

        /// <summary>
        /// IndentSize spaces, used to indent Fail details and call stack lines.
        /// </summary>
        protected string IndentString => string.Intern(new string(' ', this.IndentSize));

        public override bool IsThreadSafe => true;

        protected string HostName => this._machineName;

        /// <summary>
        /// File name of the first command-line argument, computed once with a double-checked lock;
        /// used as the source for Write, WriteLine and Fail events.
        /// </summary>
        protected string AppName
        {
            get
            {
                if (this._appName == null)
                {
                    lock (this._locker)
                    {
                        if (this._appName == null)
                        {
                            this._appName = Path.GetFileName(Environment.GetCommandLineArgs()[0]);
                        }
                    }
                }

                return this._appName;
            }
        }

        protected void Debug(string text)
        {
            OnDebugOutput?.Invoke(this, new DebugOutputArgs(DateTime.Now, this.Name, text));
        }

        protected bool IsDebug => OnDebugOutput != null;

        protected override string[] GetSupportedAttributes()
        {
            return new[] { "extraOptions", "events", "redactPattern", "redactPatternNot", "fields" };
        }

        /// <summary>
        /// Event id 0 is the id that Write, WriteLine and Fail use, so this tells whether those
        /// produce output.
        /// </summary>
        public bool IsTraceEnabled => this.IsEventLogged(0);

        /// <summary>
        /// Without an "events" attribute the ranges come from TraceEventRange.Parse(null). The
        /// cache is filled without a lock; concurrent first calls parse the same attribute and the
        /// last assignment wins.
        /// </summary>
        public bool IsEventLogged(int eventNo)
        {
            if (this._ranges == null)
            {
                TraceEventRange[]? x = null;
                var ev = this.GetAttribute("events");
                if (ev != null)
                {
                    x = TraceEventRange.Parse(ev);
                }

                this._ranges = x ?? TraceEventRange.Parse(null);
            }

            return TraceEventRange.IsInRange(this._ranges, eventNo);
        }

        /// <summary>
        /// Flushes the output buffer for the <see cref="T:System.Diagnostics.TextWriterTraceListener" />.
        /// </summary>
        public override void Flush()
        {
            // First, optimization.  If our writer is shared, we delay the flush to avoid multiple "out-of-order" write of same event.
            var shared = this.Writer as SharedWriter;
            // Looks only at the immediate caller's method name: when it is TraceEvent the writer
            // is flushed normally, and for any other caller a SharedWriter gets ExplicitFlush
            // instead.
            if (shared != null && (new StackTrace().GetFrame(1).GetMethod().Name != "TraceEvent"))
            {
                shared.ExplicitFlush();
                return;
            }

            // Otherwise write everything immediately.
            base.Flush();
        }

        /// <summary>
        /// Matches attribute names case-insensitively and returns the first match's value, or null
        /// when absent.
        /// </summary>
        protected string? GetAttribute(string attributeName)
        {
            foreach (var key in this.Attributes)
            {
                if (string.Equals(((DictionaryEntry)key).Key.ToString(), attributeName, StringComparison.OrdinalIgnoreCase))
                {
                    return ((DictionaryEntry)key).Value?.ToString();
                }
            }

            return null;
        }

        /// <summary>
        /// Parsed case-insensitively as enum member names, so flag names can be combined with
        /// commas; an empty attribute gives Default and an unknown name makes the getter throw. The
        /// setter replaces the parsed value.
        /// </summary>
        public ReadableTraceOutputOptions ExtraOptions
        {
            get
            {
                if (this._extraOptions == null)
                {
                    var op = this.GetAttribute("extraOptions");

                    if (string.IsNullOrEmpty(op))
                    {
                        this._extraOptions = ReadableTraceOutputOptions.Default;
                    }
                    else
                    {
                        this._extraOptions = (ReadableTraceOutputOptions)Enum.Parse(typeof(ReadableTraceOutputOptions), op, true);
                    }

                    this._extraOptions = this._extraOptions;
                }

                return this._extraOptions.Value;
            }

            set
            {
                this._extraOptions = value;
            }
        }

        /// <summary>
        /// Attribute format is "key[:width]=value|...": with ENV set to prod,
        /// "env:6=%ENV%|role=web" yields env="prod  " and role="web". An item without "=" gets an
        /// empty value, and a non-numeric width throws. Environment variables are expanded once,
        /// when the list is built.
        /// </summary>
        public List<KeyValuePair<string, string>> Fields
        {
            get
            {
                lock (this._locker)
                {
                    if (this._fields == null)
                    {
                        var fields = new List<KeyValuePair<string, string>>();

                        var attr = this.GetAttribute("fields");
                        if (!string.IsNullOrEmpty(attr))
                        {
                            foreach (var item in attr.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
                            {
                                var split = item.Split(new[] { '=' }, 2);
                                var key = split[0];
                                var value = split.Length == 2 ? Environment.ExpandEnvironmentVariables(split[1]) : string.Empty;

                                // Process
                                var splitWidth = key.IndexOf(':');
                                if (splitWidth >= 0)
                                {
                                    var width = int.Parse(key.Substring(splitWidth + 1));
                                    key = key.Substring(0, splitWidth);
                                    value = value.PadRight(width);
                                }

                                fields.Add(new KeyValuePair<string, string>(key, value));
                            }
                        }

                        this._fields = fields;
                    }
                }

                return this._fields;
            }

            set
            {
                this._fields = value;
            }
        }

        /// <summary>
        /// Passes an empty message to the string overload, which checks IsEventLogged and the
        /// Filter again.
        /// </summary>
        public override void TraceEvent(TraceEventCache? eventCache, string source, TraceEventType eventType, int id)
        {
            if (!this.IsEventLogged(id))
            {
                return;
            }

            if (this.Filter == null || this.Filter.ShouldTrace(eventCache, source, eventType, id, null, null, null, null))
            {
                this.TraceEvent(eventCache, source, eventType, id, string.Empty);
            }
        }

        public override void TraceEvent(TraceEventCache? eventCache, string source, TraceEventType eventType, int id, string? format, params object?[]? args)
        {
            if (!this.IsEventLogged(id))
            {
                return;
            }

            if (this.Filter == null || this.Filter.ShouldTrace(eventCache, source, eventType, id, format, args, null, null))
            {
                // Without arguments the format string is written as-is, so braces in it are not
                // interpreted; with arguments a malformed format throws from string.Format.
                if (args == null || args.Length == 0)
                {
                    this.InternalWriteEvent(eventCache!, source, eventType, id, format!);   // Presume that it is consistent with IsEventLogged
                }
                else
                {
                    this.InternalWriteEvent(eventCache!, source, eventType, id, string.Format(format!, args));
                }
            }
        }

        public override void TraceEvent(TraceEventCache? eventCache, string source, TraceEventType eventType, int id, string message)
        {
            if (!this.IsEventLogged(id))
            {
                return;
            }

            if (this.Filter == null || this.Filter.ShouldTrace(eventCache, source, eventType, id, message, null, null, null))
            {
                this.InternalWriteEvent(eventCache!, source, eventType, id, message);
            }
        }

        /// <summary>
        /// Sends the formatted text to up to three sinks independently: the Windows debugger
        /// output, the console and the writer. Console output is each message line prefixed by "# "
        /// and the event prefix with tabs turned into spaces.
        /// </summary>
        protected virtual void InternalWriteEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            string prefix;
            var text = this.FormatEventString(eventCache, source, eventType, id, message, out prefix);

            if (this.isEnabled(ReadableTraceOutputOptions.OutputDebugString) &&
                Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                // Debugger.Log is used while an attached debugger is logging; otherwise the native
                // OutputDebugString call.
                if (Debugger.IsLogging())
                {
                    Debugger.Log(0, null, text);
                }
                else
                {
                    OutputDebugString(text);
                }
            }

            if (this.isEnabled(ReadableTraceOutputOptions.OutputConsole))
            {
                // Sadly, AppVeyor has multilines.
                var consoleMessage = this.NormalizeMessage(message, TraceEventFormatAttribute.FindAssociatedAttribute(message)?.HasFields ?? false);
                var reader = new StringReader(string.Format("{0} {1}", prefix.Replace("\t", " "), consoleMessage.TrimEnd()));
                string? l;
                while ((l = reader.ReadLine()) != null)
                {
                    Console.WriteLine("# {0}", l);
                }
            }

            if (this.Writer != TextWriter.Null)
            {
                // The lock keeps text from concurrent events from interleaving in the writer;
                // EventCompleted then tells a SharedWriter the event is whole.
                lock (this._locker)
                {
                    base.Write(text);
                }

                var shr = this.Writer as SharedWriter;
                if (shr != null)
                {
                    shr.EventCompleted();
                }
            }
        }

        /// <summary>
        /// Prefix order is time, timestamp, Host, AID, AFN, PID, TID, custom fields, RID, Src, Type
        /// and ID, each ending in a tab and present only when its option is enabled. Every message
        /// line is written as prefix, trimmed line and a space; trailing whitespace is then cut and
        /// one newline added, so the result always ends with exactly one line break.
        /// </summary>
        protected string FormatEventString(TraceEventCache? eventCache, string source, TraceEventType eventType, int eventId, string message, out string prefix)
        {
            var buf = new StringBuilder(message.Length * 2);
            if (string.IsNullOrEmpty(source))
            {
                source = "n/a";
            }

            if (this.isEnabled(TraceOptions.DateTime))
            {
                // Seven fractional digits, the last four from TimeFormatter's per-event stable
                // ticks; the event cache must be non-null whenever the DateTime option is on.
                buf.Append(TimeFormatter.FormatTime(eventCache!, 7, this.isEnabled(ReadableTraceOutputOptions.LocalTime)));
                buf.Append("\t");
            }

            if (this.isEnabled(TraceOptions.Timestamp))
            {
                buf.Append(eventCache!.Timestamp.ToString().PadRight(16));
                buf.Append("\t");
            }

            if (this.isEnabled(ReadableTraceOutputOptions.Host))
            {
                buf.Append("Host=" + this._machineName.PadRight(12) + "\t");
            }

            if (this.isEnabled(ReadableTraceOutputOptions.AppDomainId))
            {
                buf.Append("AID=" + AppDomain.CurrentDomain.Id.ToString("x8") + "\t");
            }

            if (this.isEnabled(ReadableTraceOutputOptions.AppDomainFriendlyName))
            {
                buf.Append("AFN=" + AppDomain.CurrentDomain.FriendlyName.PadRight(12) + "\t");
            }

            if (this.isEnabled(TraceOptions.ProcessId))
            {
                buf.Append("PID=" + eventCache!.ProcessId.ToString("x8") + "\t");
            }

            if (this.isEnabled(TraceOptions.ThreadId))
            {
                buf.Append("TID=" + eventCache!.ThreadId.ToString().PadRight(6, ' ') + "\t");
            }           

            var fields = this.Fields;
            if (fields.Count > 0)
            {
                foreach (var field in fields)
                {
                    buf.Append(field.Key);
                    buf.Append('=');
                    buf.Append(field.Value);
                    buf.Append('\t');
                }
            }

            // Request
            if (this.isEnabled(ReadableTraceOutputOptions.RequestId))
            {
                // Name of the innermost LogicalFlowRequest, padded to 16, or blanks when there is
                // none.
                var last = LogicalFlow.LastOrDefault<LogicalFlowRequest>();
                buf.Append("RID=" + ((last?.Name) ?? "").PadRight(16) + "\t");
            }

            if (this.isEnabled(ReadableTraceOutputOptions.Source))
            {
                buf.Append("Src=" + source.PadRight(32) + "\t");
            }

            if (this.isEnabled(ReadableTraceOutputOptions.EventType))
            {
                buf.Append("Type=" + eventType.ToString().PadRight(16) + "\t");
            }

            if (this.isEnabled(ReadableTraceOutputOptions.EventId))
            {
                buf.Append("ID=" + eventId.ToString().PadRight(8) + "\t");
            }

            // Returned separately because InternalWriteEvent reuses it for console lines.
            prefix = buf.ToString();
            buf.Length = 0;

            // Redaction in NormalizeMessage only applies when an attribute with fields is found
            // for this message.
            var hasFields = TraceEventFormatAttribute.FindAssociatedAttribute(message)?.HasFields ?? false;
            message = this.NormalizeMessage(message, hasFields);
            // Splits on \n only; NormalizeMessage has already turned \r and tabs into spaces.
            foreach (var line in message.Split(new[] { '\n' }))
            {
                buf.Append(prefix);
                buf.Append(line.TrimEnd());
                buf.AppendLine(" ");
            }

            // Callstack is wrong for this type of tracing, so just avoid it
            if (this.isEnabled(TraceOptions.Callstack) && !this.isEnabled(ReadableTraceOutputOptions.SingleLine))
            {
                buf.AppendLine("CallStack:");
                foreach (var line in this.createCallStack(eventCache).Split(new[] { '\n' }))
                {
                    buf.Append(prefix);
                    buf.Append(line.TrimEnd());
                    buf.AppendLine(" ");
                }
            }

            // Trim trailing spaces
            while (buf.Length > 0 && char.IsWhiteSpace(buf[buf.Length - 1]))
            {
                buf.Length--;
            }

            buf.AppendLine();

            return buf.ToString();
        }

        /// <summary>
        /// Steps in order: redact field values, replace tabs and \r with spaces, then fold newlines
        /// when SingleLine is set. Redaction turns a value into "-#-" when its key matches
        /// redactPattern (or that pattern is absent) and does not match redactPatternNot; with
        /// redactPattern "pass", key "Password" matches because matching ignores case.
        /// </summary>
        public string NormalizeMessage(string message, bool hasFields)
        {
            if (message == null)
            {
                return message;
            }

            if (hasFields)
            {
                if (!this._redactPatternSet)
                {
                    var s = this.GetAttribute("redactPattern");
                    if (s != null)
                    {
                        this._redactPattern = new Regex(s, RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
                    }

                    s = this.GetAttribute("redactPatternNot");
                    if (s != null)
                    {
                        this._redactPatternNot = new Regex(s, RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
                    }

                    this._redactPatternSet = true;
                }

                // REDACT passwords from messages
                if (this._redactPattern != null || this._redactPatternNot != null)
                {
                    message = LogEvent.TransformFieldValues(message, (k, v) =>
                    (this._redactPattern == null || this._redactPattern.IsMatch(k)) &&
                    (this._redactPatternNot == null || !this._redactPatternNot.IsMatch(k))
                    ? "-#-" : v);
                }
            }

            // Remove all TABs, they destory output formats
            if (message.Contains("\t"))
            {
                message = message.Replace("\t", " ");
            }

            // Always remove \r
            if (message.Contains("\r"))
            {
                message = message.Replace("\r", " ");
            }

            // Each newline becomes a space, or '␤' while inside brackets: "x\ny [a\nb] c\nd"
            // becomes "x y [a␤b] c d". Brackets do not nest; the first ']' switches back to
            // spaces.
            if (this.isEnabled(ReadableTraceOutputOptions.SingleLine) && message.Contains("\n"))
            {
                var mm = new StringBuilder(message.Length);
                var prev = 0;
                var append = ' ';
                for (; ; )
                {
                    var pr = message.IndexOfAny(s_chBegin, prev);
                    if (pr == -1)
                    {
                        mm.Append(message, prev, message.Length - prev);
                        break;
                    }

                    if (pr != prev)
                    {
                        mm.Append(message, prev, pr - prev);
                    }

                    switch (message[pr])
                    {
                        case '[':
                            mm.Append(message[pr]);
                            append = '␤';
                            break;

                        case ']':
                            mm.Append(message[pr]);
                            append = ' ';
                            break;

                        case '\r':
                            break;

                        default:
                            mm.Append(append);
                            break;
                    }

                    prev = pr + 1;
                }

                message = mm.ToString();
            }

            return message;
        }

        public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, object data)
        {
            if (!this.IsEventLogged(id))
            {
                return;
            }

            if (this.Filter == null || this.Filter.ShouldTrace(eventCache, source, eventType, id, null, null, data, null))
            {
                // A null object is logged as an empty message, anything else as its ToString().
                this.InternalWriteEvent(eventCache, source, eventType, id, data == null ? string.Empty : data.ToString()!);
            }
        }

        public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, params object?[]? data)
        {
            if (!this.IsEventLogged(id))
            {
                return;
            }

            if (this.Filter == null || this.Filter.ShouldTrace(eventCache, source, eventType, id, null, null, null, data))
            {
                // Joins items with ", " and leaves null items empty, so {1, null, "x"} becomes "1,
                // , x"; the string overload then checks the id and Filter again.
                var builder = new StringBuilder();
                if (data != null)
                {
                    for (var i = 0; i < data.Length; i++)
                    {
                        if (i > 0)
                        {
                            builder.Append(", ");
                        }

                        if (data[i] != null)
                        {
                            builder.Append(data[i]);
                        }
                    }
                }

                this.TraceEvent(eventCache, source, eventType, id, builder.ToString());
            }
        }

        public override void Fail(string? message, string? detailMessage)
        {
            if (message == null)
            {
                message = string.Empty;
            }

            // Holds _locker for the whole call; the lock taken again in InternalWriteEvent is
            // re-entrant on the same thread.
            lock (this._locker)
            {
                // Early out if we cannot do anything with it
                if (!this.IsTraceEnabled)
                {
                    return;
                }

                var eventCache = new TraceEventCache();
                using (var fail = new StringWriter())
                {
                    fail.WriteLine("Fail: " + message);
                    if (!string.IsNullOrEmpty(detailMessage))
                    {
                        // Multi-line details go on separate lines, each indented by IndentString,
                        // under a "Fail details:" heading.
                        if (detailMessage.Contains("\n"))
                        {
                            fail.WriteLine("Fail details: ");
                            foreach (var line in detailMessage.Split(new[] { '\n' }))
                            {
                                fail.WriteLine(this.IndentString + line);
                            }
                        }
                        else
                        {
                            fail.WriteLine("Fail details: " + detailMessage);
                        }
                    }

                    if (this.isEnabled(ReadableTraceOutputOptions.FailCallstack))
                    {
                        fail.WriteLine("Fail Stack:");
                        fail.Write(this.createCallStack(null));
                    }

                    fail.Flush();
                    // Logged as an Error with id 0 and the application name as source, so the
                    // "events" ranges must include 0 for it to appear.
                    this.TraceEvent(new TraceEventCache(), this.AppName, TraceEventType.Error, 0, fail.GetStringBuilder().ToString());
                }
            }
        }

        /// <summary>
        /// Uses the current Environment.StackTrace when no cache is given, drops frames from the
        /// stack-trace getter, System.Diagnostics.Trace and this namespace, and indents the rest.
        /// </summary>
        private string createCallStack(TraceEventCache? eventCache)
        {
            var lines = (eventCache == null ? Environment.StackTrace : eventCache.Callstack).Split(new[] { '\n' });
            var buf = new StringBuilder();
            foreach (var stack in lines)
            {
                if (
                    !stack.Contains("System.Environment.get_StackTrace") &&
                    !stack.Contains("System.Diagnostics.Trace") &&
                    !stack.Contains("Obrabex.Common.Diagnostics."))
                {
                    buf.AppendLine(this.IndentString + stack.Trim());
                }
            }

            return buf.ToString();
        }

        /// <summary>
        /// True when any bit of opts is set, so a combined value passes if just one of its flags is
        /// enabled.
        /// </summary>
        private bool isEnabled(ReadableTraceOutputOptions opts)
        {
            return (opts & this.ExtraOptions) != 0;
        }

        private bool isEnabled(TraceOptions opts)
        {
            return (opts & this.TraceOutputOptions) != 0;
        }

        /// <summary>
        /// Characters where the SingleLine folding in NormalizeMessage stops to decide what to
        /// emit.
        /// </summary>
        private static readonly char[] s_chBegin = new[] { '\n', '\r', '[', ']' };

        /// <summary>
        /// Buffers partial lines: Write("ab") then Write("c\nd\n") logs "abc" and "d" and leaves
        /// the buffer empty. The buffer is cleared before WriteLine runs, so buffered text is
        /// dropped when tracing is off, and empty lines yield no event.
        /// </summary>
        public override void Write(string? message)
        {
            if (string.IsNullOrEmpty(message))
            {
                return;
            }

            lock (this._locker)
            {
                if (message.Contains("\n"))
                {
                    // Emit anything thats currently queued, followed by everything up till the next \n.
                    var splits = message.Split(new[] { '\n' }, StringSplitOptions.None);
                    if (splits.Length != 0)
                    {
                        var current = this._currentString;
                        this._currentString = string.Empty;
                        this.WriteLine(current + splits[0]);
                        for (var i = 1; i < splits.Length - 1; i++)
                        {
                            this.WriteLine(splits[i]);
                        }

                        if (splits.Length > 1)
                        {
                            // If message ended with a \n, then this will be empty string.
                            this._currentString = splits[splits.Length - 1];
                        }
                    }
                }
                else
                {
                    this._currentString += message;
                }
            }
        }

        /// <summary>
        /// Prepends any text buffered by Write and logs it as an Information event with id 0 from
        /// AppName; does nothing when the message is empty or event 0 is not logged.
        /// </summary>
        public override void WriteLine(string message)
        {
            if (string.IsNullOrEmpty(message))
            {
                return;
            }

            var eventCache = new TraceEventCache();
            if (this.IsTraceEnabled)
            {
                lock (this._locker)
                {
                    this.TraceEvent(eventCache, this.AppName, TraceEventType.Information, 0, this._currentString + message);
                    this._currentString = string.Empty;
                }
            }
        }

        /// <summary>
        /// Adds the current file name when the writer is a SharedWriter, for example
        /// ReadableTraceListener("app.log").
        /// </summary>
        public override string ToString()
        {
            var ret = this.GetType().Name;
            var shr = this.Writer as SharedWriter;
            if (shr != null && shr.CurrentFileStream.Name != null)
            {
                ret += "(\"" + shr.CurrentFileStream.Name + "\")";
            }

            return ret;
        }
    }
}
