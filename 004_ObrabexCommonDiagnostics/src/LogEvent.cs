namespace Obrabex.Common.Diagnostics {
	using System;
	using System.Collections.Concurrent;
	using System.Diagnostics;
	using System.Text;
	using System.Collections.Generic;

	/// <summary>
	/// An immutable log event, suitable for serialisation to CSV, over a 
	/// network, etc.. This time is universal time.
	/// </summary>
	[Serializable]
	public class LogEvent {

		private const int MaxCachedEntries = 50;

		private readonly Int32 _eventNo;
		private readonly string _source;
		private readonly string _message;
		private readonly string _other;
		private readonly UInt32 _ticks;
		private readonly DateTime _timeUtc = DefaultDate;
		private readonly TraceEventType _eventType = TraceEventType.Information;

		/// <summary>
		/// Constructor.
		/// </summary>
		public LogEvent() {
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public LogEvent(DateTime time, Int32 eventNo, TraceEventType type, string source, string message)
			: this(time, eventNo, type, source, message, null, 0) {
		}

		/// <summary>
		/// Initializes a new instance of the LogEvent class
		/// </summary>
		public LogEvent(LogEvent other)
			: this(other.TimeUtc, other.EventNo, other.EventType, other.Source, other.Message, other.Other, other.Ticks) {
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public LogEvent(
			DateTime time,
			Int32 eventNo,
			TraceEventType type,
			string source,
			string message,
			string other,
			UInt32 ticks) {

			// Local and Unspecified times are converted here (Unspecified counts as local), so
			// TimeUtc, Equals and the time columns always work in UTC.
			_timeUtc = time.ToUniversalTime();
			_eventNo = eventNo;
			_eventType = type;
			_source = source;
			_message = message;

			// An empty string is stored as null, so events built with "" or null for other compare
			// equal.
			if (!String.IsNullOrEmpty(other)) {
				_other = other;
			}

			_ticks = ticks;
		}

		/// <summary>
		/// The UTC time at which this event was logged
		/// </summary>
		public DateTime TimeUtc {
			get { return _timeUtc; }
		}

		/// <summary>
		/// The time (sub-ms precision) at which this event was logged
		/// </summary>
		public UInt32 Ticks {
			get { return _ticks; }
		}

		/// <summary>
		/// The TraceEventType (Information, Critical, etc..) of the event
		/// </summary>
		public TraceEventType EventType {
			get { return _eventType; }
		}

		/// <summary>
		/// A unique number for this event
		/// </summary>
		public Int32 EventNo {
			get { return _eventNo; }
		}

		/// <summary>
		/// The caller or source for this event
		/// </summary>
		public string Source {
			get { return _source; }
		}

		/// <summary>
		/// The human-readable description of this event
		/// </summary>
		public string Message {
			get { return _message; }
		}

		/// <summary>
		/// Additional fields associated with this event
		/// </summary>
		public string Other {
			get { return _other; }
		}

		/// <summary>
		/// Parses _message to a dictionary of field names and values.
		/// </summary>
		public LogFields ParseMessageFields() {
			string def;
			return Parse(_message, true, out def);
		}

		public LogFields ParseOtherFields() {
			LogFields fields = new LogFields(false);

			if (_other != null) {
				string[] pairs = _other.Split('\t');
				foreach (var pair in pairs) {
					// Splitting stops at the first '=', so a value may itself contain '='; a pair
					// with no '=' is dropped, and a repeated name keeps its last value.
					string[] name_value = pair.Split(new char[] { '=' }, 2);
					if (name_value.Length == 2) {
						fields[name_value[0]] = name_value[1];
					}
				}
			}

			return fields;
		}

		/// <summary>
		/// True if this event is within the timerange; or if the timerange is null
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage(
			"Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0"
			)]
		public bool IsInRange(LogTimeRange lr) {
			return lr == null || lr.IsInRange(_timeUtc);
		}

		/// <summary>
		/// Obsolete
		/// </summary>
		public string GetDefaultMessageField() {
			string def;
			Parse(_message, false, out def);
			return def;
		}

		/// <summary>
		/// Obsolete; breaks Xml Serialisation
		/// </summary>
		public object Fields {
			get { return ParseFields(); }
		}

		public LogFields ParseFields() {
			int n = 0;

			// Trims the shared cache once it holds more than 50 entries, evicting oldest first and
			// at most 50 per call, so one call's cleanup cost stays bounded.
			while (s_cacheQueue.Count > MaxCachedEntries && n++ < MaxCachedEntries) {
				LogEvent lr;
				if (s_cacheQueue.TryDequeue(out lr)) {
					LogFields zap;
					s_cacheValue.TryRemove(lr, out zap);
				}
			}

			{
				LogFields fields;
				// Every cache hit returns the same LogFields instance, so changes a caller makes
				// to it are seen by later callers.
				if (s_cacheValue.TryGetValue(this, out fields)) {
					return fields;
				}
			}

			LogFields message = ParseMessageFields();

			// A name present in both places takes its value from the tab-separated fields, not the
			// message.
			foreach (var message_pair in ParseOtherFields()) {
				message[message_pair.Key] = message_pair.Value;
			}

			// Enqueue only when this thread added the entry, so each cached entry is queued once
			// for eviction.
			if (s_cacheValue.TryAdd(this, message)) {
				s_cacheQueue.Enqueue(this);
			}

			return message;
		}

		public override bool Equals(object obj) {

			LogEvent other = obj as LogEvent;

			if (other == null) {
				return false;
			} else {
				return this._timeUtc        == other._timeUtc
					&& this._eventType      == other._eventType
					&& this._eventNo        == other._eventNo
					&& this._source         == other._source
					&& this._message        == other._message
					&& this._ticks          == other._ticks
					&& this._other          == other._other
				;
            }
        }

		public override int GetHashCode() {
			// Only the time is hashed, which agrees with Equals because equal events share a time;
			// events with the same time share a bucket.
			return _timeUtc.GetHashCode();
		}

		/// <summary>
		/// The default field names used to frame this log event as a
		/// human-readable string.
		/// </summary>
		public static IEnumerable<string> DefaultFields {
			get { return s_defaultFields; }
		}

		/// <summary>
		/// Frame this log event as a human-readable string using default
		/// field names and formatting.
		/// </summary>
		public override string ToString() {
			return ToString(s_defaultFields, null);
		}

		/// <summary>
		/// Frame this log event as a human-readable string using fields
		/// derived from the given trace options
		/// </summary>
		public static string[] ToFields(TraceOptions trOptions, ReadableTraceOutputOptions extraOptions) {
			List<string> fields = new List<string>(10);

			if ((trOptions & TraceOptions.DateTime) != 0) {
				if ((extraOptions & ReadableTraceOutputOptions.LocalTime) != 0) {
					fields.Add("TimeLocal");
				} else {
					fields.Add("TimeUtc");
				}
			}

			if ((extraOptions & ReadableTraceOutputOptions.Host) != 0) {
				fields.Add("Host");
			}

			if ((extraOptions & ReadableTraceOutputOptions.AppDomainId) != 0) {
				fields.Add("AID");
			}

			if ((extraOptions & ReadableTraceOutputOptions.AppDomainFriendlyName) != 0) {
				// The ",16" suffix sets a minimum column width of 16 characters in ToString.
				fields.Add("AFN,16");
			}

			if ((trOptions & TraceOptions.ProcessId) != 0) {
				fields.Add("PID");
			}

			if ((trOptions & TraceOptions.ThreadId) != 0) {
				fields.Add("TID");
			}

			if ((extraOptions & ReadableTraceOutputOptions.Source) != 0) {
				fields.Add("Source");
			}

			if ((extraOptions & ReadableTraceOutputOptions.EventType) != 0) {
				fields.Add("EventType");
			}

			if ((extraOptions & ReadableTraceOutputOptions.EventId) != 0) {
				fields.Add("EventId");
			}

			// The message always comes last, after every column.
			fields.Add("message");

			return fields.ToArray();
		}

		/// <summary>
		/// Frame this log event as a human-readable string using the specified
		/// fields.
		/// </summary>
		public string ToString(IEnumerable<string> fields, LogFields di) {
			if (fields == null) {
				fields = s_defaultFields;
			}

			StringBuilder headers = new StringBuilder();
			string value = null, name;
			bool defaultMessageField = false;

			foreach (string fieldName in fields ?? new string[0]) {

				int? minWidth = null;

				{
					int comma = fieldName.IndexOf(',');
					if (comma >= 0) {
						// The text after the comma must be an integer width; anything else makes
						// Int32.Parse throw.
						minWidth = Int32.Parse(fieldName.Substring(comma + 1));
						name = fieldName.Substring(0, comma);
					} else {
						name = fieldName;
					}
				}

				value = null;

				switch (name.ToLowerInvariant()) {
				// The time column has no "name=" label. After the milliseconds come four extra
				// digits from the ticks: ticks 123456 gives "3456".
				case "timeutc":    name = string.Empty; value = TimeUtc.ToString("yyyy-MM-ddTHH:mm:ss.fff'" + (_ticks % 10000).ToString("0000") + "'K'\t'", System.Globalization.CultureInfo.InvariantCulture); break;
				case "timelocal":  name = string.Empty; value = TimeUtc.ToLocalTime().ToString("yyyy-MM-ddTHH:mm:ss.fff'" + (_ticks % 10000).ToString("0000") + "'K'\t'", System.Globalization.CultureInfo.InvariantCulture); break;

				case "message":
				case "":
					defaultMessageField = true;
					// The message is not a column; it is appended after all columns, once per
					// message line.
					continue;

				case "source": name = "Src"; value = (Source ?? "-"); minWidth = minWidth ?? 32; break;
				case "eventtype": name = "Type"; value = _eventType.ToString(); minWidth = minWidth ?? 16; break;
				case "eventid": name = "ID"; value = _eventNo.ToString(); break;
				case "pid": name = "PID"; goto default;
				case "tid": name = "TID"; goto default;
				case "afn": name = "AFN"; goto default;

				case "host":
				default:
					// Parses the event's own fields lazily, at most once per call. A supplied
					// LogFields is used instead, and the event's fields are then ignored.
					if (di == null && _other != null) {
						di = this.ParseOtherFields();
					}

					if (di != null) {
						value = di[name];
					}
					break;
				}

				if (!String.IsNullOrEmpty(name)) {
					// Spaces in a name become no-break spaces, so the name stays one token that
					// getFieldName accepts.
					headers.Append(name.IndexOf(' ') == -1 ? name : name.Replace(' ', '\u00A0'));
					headers.Append('=');
				}

				// Tabs and line breaks inside a value become spaces, so each column stays on one
				// tab-separated line.
				if (value != null && value.IndexOfAny(new char[] { '\t', '\n', '\r' }) > -1) {
					value = value.Replace("\t", " ").Replace("\r", " ").Replace("\n", " ");
				}

				headers.Append((value ?? string.Empty).PadRight(minWidth ?? 8));

				headers.Append('\t');
			}

			string prefix_ = headers.ToString();
			headers.Length = 0;

			string value_ = defaultMessageField && _message != null ? _message : string.Empty;

			if (!value_.Contains("\n")) {
				headers.Append(prefix_);
				headers.Append(value_.TrimEnd());
			} else {
				// Each message line is repeated with the full column prefix, so every output line
				// can be read alone. TrimEnd also drops a '\r' left from "\r\n".
				string[] values = value_.Split(new char[] { '\n' }, StringSplitOptions.None);
				for (int i = 0; i < values.Length; i++) {
					headers.Append(prefix_);
					headers.Append(values[i].TrimEnd());
					if (i != values.Length - 1) {
						headers.AppendLine(" ");
					}
				}
			}

			return headers.ToString();
		}


		/// <summary>
		/// Reads name[value] pairs; the name is the token before '[', and "" for a bare bracket.
		/// For "user[bob] [x]" a complete parse gives user=bob and ""=x. A partial parse returns
		/// null and sets defaultField to "x" from the first bare bracket.
		/// </summary>
		public static LogFields Parse(string message, bool complete, out string defaultField) {
			defaultField = null;
			string message_ = message ?? string.Empty;

			int start = 0;
			int end = 0;

			LogFields fields = complete ? new LogFields(false) : null;

			for (; (start = message_.IndexOf('[', start)) != -1; start = end) {

				// The value ends at the first ']', so "[a[b]" yields "a[b".
				end = message_.IndexOf(']', start);

				if (end < 0) {
					break;
				}

				string field = getFieldName(message_, start);

				// Only values are unescaped; names are taken as written.
				string value = UnescapeValue(message_.Substring(start + 1, end - start - 1));

				if (!complete) {
					if (String.IsNullOrEmpty(field)) {
						defaultField = value;
						return null;
					}
				} else {
					// It is possible to have a field name appear twice
					fields[field] = value;
				}
			}

			return fields;

		}

		/// <summary>
		/// Given a string value, this method will unescape non-ascii control
		/// characters.
		/// </summary>
		/// <param name="value">String to unescape</param>
		/// <returns>Unescaped string</returns>
		public static string UnescapeValue(string value) {
			if (value != null && value.IndexOfAny(s_unescape) != -1) {
				// Every substitute character becomes its real character, including substitutes the
				// value held before escaping.
				return value.Replace(s_unescape[0], '[').Replace(s_unescape[1], ']').Replace(s_unescape[2], '\n');
			} else {
				return value;
			}
		}

		/// <summary>
		/// Given a string value, this method will escape non-ascii control
		/// characters and values that are magic to LogEvent parsing
		/// e.g. '\n', '[', ']'
		/// </summary>
		/// <param name="value">String to escape</param>
		/// <returns>Escaped string</returns>
		public static string EscapeValue(string value, bool escapeNewlines = false) {
			if (value != null && value.IndexOfAny(s_escape) != -1) {
				value = value.Replace('[', s_unescape[0]).Replace(']', s_unescape[1]);
				if (escapeNewlines) {
					// Line breaks are kept unless asked for, though any of the three characters
					// triggers the bracket replacement.
					value = value.Replace('\n', s_unescape[2]);
				}
			}

			return value;
		}

		/// <summary>
		/// Rewrites values in place: "a[1] b[2]", with "a" mapped to "X", becomes "a[X] b[2]".
		/// Values reach the transform still escaped, and its result is inserted as is. The original
		/// instance is returned when nothing changes.
		/// </summary>
		public static string TransformFieldValues(string message, Func<string, string, string> transform) {

			if (transform == null || string.IsNullOrEmpty(message)) {
				return message;
			}

			int start = 0;
			int end = 0;

			StringBuilder txfmMessage = new StringBuilder(message.Length);
			bool dirty = false;

			int close;
			for (; (start = message.IndexOf('[', end)) != -1; end = close) {
				close = message.IndexOf(']', start);
				if (close < 0) {
					break;
				}

				string fieldName = getFieldName(message, start);
				string fieldValue = message.Substring(start + 1, close - start - 1);
				string txfm = transform(fieldName, fieldValue);

				if (txfm == fieldValue) {
					// Copies up to but not including ']'; the next chunk starts at that ']'
					// because end becomes close.
					txfmMessage.Append(message, end, close - end);
				} else {
					txfmMessage.Append(message, end, start - end + 1);
					txfmMessage.Append(txfm);
					dirty = true;
				}
			}

			if (dirty) {
				txfmMessage.Append(message, end, message.Length - end);
				return txfmMessage.ToString();
			}

			return message;
		}

		private static string getFieldName(string msg, int start) {
			int nameEnd = start - 1;

			// Skips separators between name and bracket, so "user = [x]" still yields "user".
			while (nameEnd >= 0 && " :=\u00A0".IndexOf(msg[nameEnd]) != -1) {
				nameEnd--;
			}

			int nameStart = nameEnd;

			while (nameStart >= 0 && (Char.IsLetterOrDigit(msg[nameStart]) || "@#$-_\u00A0".IndexOf(msg[nameStart]) != -1)) {
				nameStart--;
			}

			// Gives "" when no name character precedes the bracket, such as at the start of the
			// text.
			nameStart++;

			return msg.Substring(nameStart, nameEnd - nameStart + 1);
		}
		
		/// <summary>
		/// The time of events made with the parameterless constructor.
		/// </summary>
		public static readonly DateTime DefaultDate = new DateTime(1990, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		private static readonly char[] s_escape = new char[] { '[', ']', '\n' };
		private static readonly char[] s_unescape = new char[] { '［', '］', '␤' };

		private static readonly ConcurrentQueue<LogEvent> s_cacheQueue = new ConcurrentQueue<LogEvent>();
		private static readonly ConcurrentDictionary<LogEvent, LogFields> s_cacheValue = new ConcurrentDictionary<LogEvent, LogFields>();
		/// <summary>
		/// Names are matched case-insensitively, so "EventID" selects the eventid column.
		/// </summary>
		private static readonly string[] s_defaultFields = new string[] { "TimeUtc", "EventType", "EventID", "Message" };
	}
}
