/*
 * Buffers text written through the TextWriter API and forwards it to System.Diagnostics tracing
 * when flushed. By default the text goes to Trace; with a TraceSource it goes there with a fixed
 * event type and code. An optional prefix is placed in front of every line. With autoFlush, each
 * Write call becomes its own trace entry; otherwise text builds up until Flush or Dispose.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Obrabex.Common.Diagnostics
{
	public class TraceWriter : StringWriter
	{
	    private readonly bool _autoFlush;
	    private TraceSource _traceSource;
	    private int _eventCode;
	    private TraceEventType _eventType = TraceEventType.Information;
	    private readonly string _prefix;

		public TraceWriter()
			: this(null, false)
		{
		}

		public TraceWriter(bool autoFlush)
			: this(null, autoFlush)
		{
		}

		public TraceWriter(string prefix)
			: this(prefix, false)
		{
		}

		public TraceWriter(string prefix, bool autoFlush)
		{
			_prefix = prefix;
			_autoFlush = autoFlush;
		}

		public TraceWriter(TraceSource source)
		: this(source, TraceEventType.Verbose, 0, String.Empty, false)
		{
		}

		public TraceWriter(TraceSource source, TraceEventType type, int eventCode, String prefix, bool autoFlush)
			 : this(prefix, autoFlush)
		{
			_traceSource = source;
			_eventType = type;
			_eventCode = eventCode;
		}

		public override void Flush()
		{
			if (GetStringBuilder().Length > 0)
			{
				// Without a prefix, the whole buffer goes out as one entry with trailing
				// whitespace removed.
				if (String.IsNullOrEmpty(_prefix))
				{
					if (_traceSource == null)
						Trace.WriteLine(ToString().TrimEnd());
					else
						_traceSource.TraceEvent(_eventType, _eventCode, ToString().TrimEnd());
				}
				else
				{
					var sb = new StringBuilder();
					// For example, prefix "> " with the buffered text "a\r\nb\r\n" is trimmed to
					// "a\r\nb", split into "a\r" and "b", and produces the lines "> a" and "> b".
					var lines = ToString().TrimEnd().Split('\n');
					foreach (string line in lines)
					{
						sb.AppendLine(_prefix + line.TrimEnd('\r'));
					}
					if (_traceSource == null)
						Trace.Write(sb);
					else
					{
						var withPrefix = sb.ToString().TrimEnd();
						if (withPrefix.Length > 0)
							_traceSource.TraceEvent(_eventType, _eventCode, withPrefix);
					}
				}
			}
			// The buffer is emptied after every flush, so each piece of text is sent only once.
			GetStringBuilder().Length = 0;
			base.Flush();
		}

		public override void Write(char value)
		{
			base.Write(value);
			if (_autoFlush)
				Flush();
		}

		public override void Write(string value)
		{
			base.Write(value);
			if (_autoFlush)
				Flush();
		}

		public override void Write(char[] buffer, int index, int count)
		{
			base.Write(buffer, index, count);
			if (_autoFlush)
				Flush();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				Flush();
			}
			base.Dispose(disposing);
		}
	}
}
