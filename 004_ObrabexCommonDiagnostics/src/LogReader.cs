/*
 * Reads a UTF-8, tab-separated log stream and turns it into LogEvent records. ReadLine splits raw
 * bytes into lines through a growable buffer and keeps a byte offset, which Position exposes and
 * can seek to. Parse pulls lines from ReadLine, reads the leading timestamp and key=value fields,
 * and joins continuation lines into one message. GetRange uses Position and Parse to sample the
 * head and tail of the stream for the earliest and latest event time, then restores the position.
 * For a file written within the last few seconds, reading at the end waits briefly and retries
 * once instead of stopping at once.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Diagnostics;
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Runtime.ExceptionServices;

namespace Obrabex.Common.Diagnostics
{
	public class LogReader : ILogReader<LogEvent>, IDisposable
	{
		/// <summary>
		/// Maps each TraceEventType name, with exact case, to its value; the type= field of a line
		/// is looked up here.
		/// </summary>
		private static readonly Dictionary<string, TraceEventType> s_types = getTypes();
        /// <summary>
        /// Passing this to Parse as otherFields keeps every extra key=value field on each event.
        /// </summary>
        public static readonly string[] AllFields = new string[] { "*" };
		
        /// <summary>
        /// Owns the stream and, for a file written within the last five seconds, enables the 200 ms
        /// end-of-stream retry.
        /// </summary>
        public LogReader(Stream stream) : this(stream, liveFile(stream), true)
        { 
        }

        public LogReader(Stream stream, bool ownsStream) : this(stream, liveFile(stream), ownsStream) 
        { 
        }

		/// <summary>
		/// A null liveFileRetry disables waiting at end of stream; a value makes ReadLine wait that
		/// long and read once more when the last line ended with a space.
		/// </summary>
		public LogReader(Stream stream, TimeSpan? liveFileRetry, bool ownsStream)
		{
            _ownsStream = ownsStream;

            _stream = stream;
            _offset = 0;
            // The starting offset follows the stream's current position; a stream that cannot
            // report one starts at 0.
            try
            {
                _offset = stream.Position;
            }
            catch { }

            _liveFileRetry = liveFileRetry;
		}

        /// <summary>
        /// Holds raw bytes from _pos to _len that are not yet returned as lines; starts at 64 KiB
        /// and doubles whenever one line fills it.
        /// </summary>
        private byte[] _buf = new byte[65536];

        private Stream _stream;
        /// <summary>
        /// Byte offset in the stream of _buf[_pos], the start of the next unread line.
        /// </summary>
        private long _offset;
        private int _pos;
        private int _len;
        private string _lastLine;
        /// <summary>
        /// Set after a live-file retry; from then on ReadLine stops when a line's leading field no
        /// longer matches the previous line's.
        /// </summary>
        private bool _abortTimeDifferent;
        private TimeSpan? _liveFileRetry;
        private readonly bool _ownsStream;

        ~LogReader()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Closes the stream only when called from Dispose and the reader owns it; the reference is
        /// dropped in both paths.
        /// </summary>
        protected virtual void Dispose(bool dispose)
        {
            if (dispose && this._stream != null && this._ownsStream)
            {
                this._stream.Dispose();
            }
            this._stream = null;
            
        }

        public Stream BaseStream
        {
            get
            {
                return this._stream;
            }
        }
        public virtual long Position
        {
            get
            {
                return this._offset;
            }
            set
            {
                // Seeking needs a seekable stream; the buffer is emptied so the next ReadLine
                // starts exactly at the new offset.
                this._stream.Position = value;
                this._offset = value;
                this.DiscardBufferedData();
            }
        }
        /// <summary>
        /// Forgets buffered bytes and the previous line, so the live-file stop check starts over;
        /// the stream itself is not moved.
        /// </summary>
        public virtual void DiscardBufferedData()
        {
            this._pos = 0;
            this._len = 0;
            this._abortTimeDifferent = false;
            this._lastLine = null;
        }

        public virtual string ReadLine() => this.ReadLine(CancellationToken.None);
		/// <summary>
		/// Returns the next LF-terminated line without its CR or a leading UTF-8 byte-order mark,
		/// or null at end of stream. Bytes after the last LF stay buffered and are returned only
		/// once a later read supplies their LF, so a reader can resume on a file that is still
		/// being written.
		/// </summary>
		public virtual string ReadLine(CancellationToken cancel)
		{
			for (; ; )
			{
				for (int i = this._pos; i < this._len; i++)
				{
					if (this._buf[i] == (byte)10)
					{
						// Example: bytes 'ab\r\n' from _pos give count 2 after the CR is dropped,
						// while the offset below still advances by 4.
						int count = i - this._pos;

						if (count > 0 && this._buf[i - 1] == 13)
							count--;
						// Skips a UTF-8 byte-order mark at the start of a line and counts its 3
						// bytes into the offset.
						if (_buf.Length >= 3 && this._buf[this._pos] == 239 && this._buf[this._pos + 1] == 187 && this._buf[this._pos + 2] == 191)
						{
							this._pos += 3;
							this._offset += 3;
							count -= 3;
						}
						string str = Encoding.UTF8.GetString(this._buf, this._pos, count);
						this._offset += (long)(i - this._pos + 1);
						this._pos = i + 1;
						// After a live retry, a line whose first tab sits at another index and
						// whose text before it differs from the previous line's is consumed and
						// reading ends with null.
						if (this._abortTimeDifferent && this._lastLine != null)
						{
							int lastPos = this._lastLine.IndexOf('\t');
							int pos = str.IndexOf('\t');
							if (lastPos != pos && lastPos != -1 && pos != -1 && this._lastLine.Substring(0, lastPos) != str.Substring(0, pos))
							{
								return null;
							}
						}
						this._lastLine = str;
						return str;
					}
				}
				// No LF is left in the buffer: the partial line moves to the front so the read
				// below has room after it.
				if (this._pos < this._len && this._pos != 0)
				{
					int size = this._len - this._pos;
					Buffer.BlockCopy(this._buf, this._pos, this._buf, 0, size);
					this._pos = 0;
					this._len = size;
				}
				// A line longer than the whole buffer forces a doubling, for example from 65536 to
				// 131072 bytes.
				if (this._buf.Length == this._len)
				{
					byte[] array = new byte[this._buf.Length * 2];
					Buffer.BlockCopy(this._buf, 0, array, 0, this._buf.Length);
					this._buf = array;
				}
				int num = this._stream.Read(this._buf, this._len, this._buf.Length - this._len);
				if (num == 0) //EOF
				{
					// A last line ending in a space means its message continues (see Parse), so on
					// a live file one more read is tried after waiting.
					if (this._lastLine != null && this._liveFileRetry.HasValue && this._lastLine.EndsWith(" ", StringComparison.Ordinal))  // Live file with missing line end -> retry
					{
                        // Without a cancellable token this sleeps; otherwise the wait ends early
                        // on cancellation and throws OperationCanceledException.
                        if (!cancel.CanBeCanceled)
							Thread.Sleep(_liveFileRetry.Value); 
						else
						{
							cancel.WaitHandle.WaitOne(_liveFileRetry.Value);
							cancel.ThrowIfCancellationRequested();
						}

						num = this._stream.Read(this._buf, this._len, this._buf.Length - this._len);
						this._abortTimeDifferent = true;
					}

					if (num == 0)
						return null;
				}
				this._len += num;
			}
		}

		/// <summary>
		/// The earliest time comes from events in about the first 64 KiB, the latest from those and
		/// from the last 64 KiB; for a 1,000,000-byte file the tail pass starts at offset 934,464.
		/// The caller's Position is restored at the end, which also discards buffered data.
		/// </summary>
		public virtual LogTimeRange GetRange(CancellationToken cancel)
		{
			DateTime? tsCandate = null;
			DateTime? tsCandateEnd = null;
			long position = this.Position;
			const long rangeToAnalyze = 1024 << 6;
			this.Position = 0;
			foreach (LogEvent log in this.Parse())
			{
				if (!tsCandateEnd.HasValue || tsCandateEnd.Value < log.TimeUtc)
				{
					tsCandateEnd = new DateTime?(log.TimeUtc);
				}
				if (!tsCandate.HasValue || tsCandate.Value > log.TimeUtc)
				{
					tsCandate = new DateTime?(log.TimeUtc);
				}
				// Stops once the offset passes 65536 bytes, so only the head of a large file is
				// parsed here.
				if (this.Position > rangeToAnalyze)
				{
					break;
				}
			}
			// The tail pass is skipped when the head held no events.
			if (tsCandate.HasValue)
			{
				this.Position = Math.Max(0L, this.BaseStream.Length - rangeToAnalyze);
				this.DiscardBufferedData();
				// Discards the first line after the seek, which may start mid-line.
				this.ReadLine(cancel);
				foreach (LogEvent log in this.Parse())
				{
					if (!tsCandateEnd.HasValue || tsCandateEnd.Value < log.TimeUtc)
					{
						tsCandateEnd = new DateTime?(log.TimeUtc);
					}
				}
			}
			this.Position = position;
			return new LogTimeRange(tsCandate, tsCandateEnd);
		}

		/// <summary>
		/// Opens the file shared for writing, yields its events and disposes the reader when
		/// enumeration ends or the enumerator is disposed.
		/// </summary>
		public static IEnumerable<LogEvent> ParseFile(string file, string[] otherFields = null)
		{
			using (LogReader reader = CreateFromFile(file))
				foreach (LogEvent ev in reader.Parse(otherFields, default))
					yield return ev;
		}
	
		public IEnumerable<LogEvent> Parse() => this.Parse((string[])null, CancellationToken.None);
		public IEnumerable<LogEvent> Parse(CancellationToken cancel) =>  this.Parse((string[])null, cancel);
		/// <summary>
		/// Lazily yields one LogEvent per record and checks cancel before each line. In
		/// otherFields, '*' keeps all unknown fields, an entry containing '=' is copied as-is into
		/// every event's extra fields, and any other entry names a field to keep, matched
		/// case-insensitively.
		/// </summary>
		public virtual IEnumerable<LogEvent> Parse(string[] otherFields, CancellationToken cancel)
		{
			StringBuilder sbText = new StringBuilder();
			StringBuilder le_other = new StringBuilder();

			// A line read while collecting a message that does not belong to it stays here and
			// becomes the next record's first line.
			string line = null;

			bool parseFields = false;
			bool allFields = false;
			Dictionary<string, bool> fields = new Dictionary<string, bool>();

			LogEvent prev = null;

			string otherDefault = "";

            //If no field is pre-defined(in code), obviously, there is nothing left to serch for.***
            if (otherFields != null && otherFields.Length > 0)
            {
                parseFields = true;
                foreach (string fn in otherFields)
                {
                    if (fn == "*")
                        allFields = true;
                    else
                    if (fn.Contains("="))
                    {
                        if (otherDefault.Length > 0)
                            otherDefault += "\t";
                        otherDefault += fn;
                    }
                    else
                        fields[fn.ToLowerInvariant()] = true;
                }
            }

            while (true)
			{
				cancel.ThrowIfCancellationRequested();

				if (line == null)
					line = this.ReadLine(cancel);
				if (line == null)
					break;
				// Blank lines, lines starting with '#' and lines without a tab are skipped.
				if (line.Length == 0 || line[0] == '#' || line.IndexOf('\t') == -1)
					line = null;
				else
				{
					int startPos = 0;
					int endPos = 0;
					int tabCount = 0;

					string source = null;
					TraceEventType eventType = TraceEventType.Information;
					DateTime timestamp = LogEvent.DefaultDate;
					int id = 0;
					uint ticks = 0;

					le_other.Length = 0;
					if (otherDefault.Length > 0)
						le_other.Append(otherDefault);
 
                    for (; ; )
					{
						// Only tab-terminated fields are handled here; the text after the last tab
						// is the message.
						endPos = line.IndexOf('\t', startPos, line.Length - startPos);
						if (endPos == -1)
							break;

						int len = endPos - startPos;

						for (; len > 0 && isWhiteSpace(line[startPos + len - 1]); len--)
						{
						}
						if (tabCount++ == 0)
						{
							string time = line.Substring(startPos, len);
							// Fast path for a fixed layout such as yyyy-MM-ddTHH:mm:ss.fffZ,
							// reading digits by position; 48 is the character code of '0'.
							if (time.Length > 23 && time[10] == 'T' && time[time.Length - 1] == 'Z')
							{
								// CommonFormat1
								var stamp_tmp = new DateTime(
									(time[0] - 48) * 1000 + (time[1] - 48) * 100 + (time[2] - 48) * 10 + (time[3] - 48),
									(time[5] - 48) * 10 + (time[6] - 48),
									(time[8] - 48) * 10 + (time[9] - 48),
									(time[11] - 48) * 10 + (time[12] - 48),
									(time[14] - 48) * 10 + (time[15] - 48),
									(time[17] - 48) * 10 + (time[18] - 48),
									(time[20] - 48) * 100 + (time[21] - 48) * 10 + (time[22] - 48),
									DateTimeKind.Utc);

								// With seven fraction digits, the four after the milliseconds
								// become ticks: '.1234567Z' gives 123 ms and ticks 4567.
								if (time.Length > 27) // .1234567
								{
									ticks = (uint)((time[23] - 48) * 1000 +
												(time[24] - 48) * 100 +
												(time[25] - 48) * 10 +
												(time[26] - 48));
								}
								else
									ticks = 0;
								// Years outside 2000 to 2100 leave the timestamp at
								// LogEvent.DefaultDate.
								if (stamp_tmp.Year >= 2000 && stamp_tmp.Year <= 2100)
									timestamp = stamp_tmp;
							}
							else if (DateTime.TryParse(time, null, DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowTrailingWhite | DateTimeStyles.AllowInnerWhite | DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var res))
							{
								// Other layouts go through DateTime.TryParse with the current
								// culture, are treated as UTC and carry no extra ticks.
								ticks = 0;
								if (res.Year >= 2000 && res.Year <= 2100)
									timestamp = res;
							}
						}
						else if (len > 0)
						{
							// Fields without '=' are ignored; the key is everything before the
							// first '=' and may be empty.
							int eqPos = line.IndexOf('=', startPos, len);
							if (eqPos >= 0)
							{
								string value = line.Substring(eqPos + 1, startPos + len - eqPos - 1);
								string key = line.Substring(startPos, eqPos - startPos);
								switch (key.ToLowerInvariant())
								{
									case "src":
										// Interned so repeated sources share one string instance
										// across events.
										source = String.Intern(value);
										break;
									case "type":
										// Type names must match a TraceEventType name in exact
										// case; anything else becomes Information.
										if (!s_types.TryGetValue(value, out eventType))
											eventType = TraceEventType.Information;
										break;
									case "id":
										// A non-numeric id leaves id at 0.
										int.TryParse(value, NumberStyles.Integer, null, out id);
										break;
                                    default:
                                        if (parseFields)
                                        {
                                            if (allFields || fields.ContainsKey(key.ToLowerInvariant()))
											{
                                                if (le_other.Length > 0)
                                                    le_other.Append('\t');
                                                // Key case is kept in the output, with non-breaking
                                                // spaces turned into plain spaces.
                                                le_other.Append(key.IndexOf('\u00A0') == -1 ? key : key.Replace("\u00A0", " "));
                                                le_other.Append('=');
                                                le_other.Append(value);
											}
                                        }
                                        break;
                                }
							}
						}

						startPos = endPos + 1;
						if (startPos >= line.Length)
							break;
					}

					// Reading messages
					int messagePos = line.LastIndexOf('\t');
					// messagePos is the first line's last tab; a continuation line needs a tab at
					// the same index and the same text before it, meaning the same timestamp and
					// fields.
					sbText.Length = 0;
					sbText.Append(line, messagePos + 1, line.Length - messagePos - 1);
					sbText.AppendLine();
					string firstLine = line;
					// A message line ending in a space continues into the following lines.
					bool multiline = line.Length > 0 && line[line.Length - 1] == ' ';
					for (; ; )
					{
						line = this.ReadLine(cancel);
						if (line == null)
							break;
						if (line.Length == 0 || line[0] == '#' || line.IndexOf('\t') == -1)
							continue;
						// A line with a different prefix ends the message and is kept for the next
						// record.
						if (line.Length <= messagePos || line[messagePos] != '\t' || string.CompareOrdinal(firstLine, 0, line, 0, messagePos) != 0)
							break;
						bool nextmultiline = line[line.Length - 1] == ' ';
						// A plain first line takes further plain lines with the same prefix but
						// stops before one ending in a space; a space-ended first line takes lines
						// up to and including the first one that does not end in a space.
						if (!multiline && nextmultiline)
							break;
						sbText.Append(line, messagePos + 1, line.Length - messagePos - 1);
						sbText.AppendLine();
						if (multiline && !nextmultiline)
						{
							// That closing line is consumed, so the outer loop reads a fresh one.
							line = null;
							break;
						}
					}

					// Trims the newline added after the last piece and any other trailing
					// whitespace.
					int lastMessagePos = sbText.Length;
					for (; lastMessagePos > 0 && isWhiteSpace(sbText[lastMessagePos - 1]); lastMessagePos--)
					{ /* no-op */ }
					sbText.Length = lastMessagePos;

					// Keeps ticks below 10000. An event that shares the previous timestamp but has
					// fewer ticks gets one more than the previous event, which keeps order within
					// that instant; for example, previous 4567 and this 0 give 4568.
					ticks %= 10000;
					if (prev != null && prev.TimeUtc == timestamp && ticks % 10000 < prev.Ticks)
						ticks = prev.Ticks + 1;

					LogEvent le = new LogEvent(timestamp, id, eventType, source, sbText.ToString(), le_other.Length > 0 ? le_other.ToString() : null, ticks);
			
					prev = le;
					yield return le;
				}
			}
		}
		#region private

		private static Dictionary<string, TraceEventType> getTypes()
		{
			Dictionary<string, TraceEventType> types = new Dictionary<string, TraceEventType>();
			foreach (TraceEventType type in Enum.GetValues(typeof(TraceEventType)))
				types[type.ToString()] = type;
			return types;
		}
        /// <summary>
        /// Only space, tab, LF and CR count, unlike char.IsWhiteSpace.
        /// </summary>
        private static bool isWhiteSpace(char c)
        {
            return c == ' ' || c == '\t' || c == '\n' || c == '\r';
        }
        /// <summary>
        /// Returns a 200 ms retry only for a FileStream whose file was written within the last five
        /// seconds; any exception yields null.
        /// </summary>
        private static TimeSpan? liveFile(Stream stream)
        {
            try
            {
                if (stream is FileStream si && new FileInfo(si.Name).LastWriteTimeUtc > DateTime.UtcNow.AddSeconds(-5))
                    return TimeSpan.FromMilliseconds(200);
            }
            catch { }

            return null;
        }

		public static LogReader CreateFromFile(string filename)
        {
            // FileShare.ReadWrite lets the file be read while another process keeps writing to it;
            // the 1 MiB buffer serves large sequential reads.
            FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1024 * 1024);
            LogReader reader = new LogReader(fs, true);
            return reader;

        }

        #endregion
    }
}
