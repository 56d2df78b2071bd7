/*
 * Splits the text written to it into lines and passes each finished line to the LineWriter
 * callback, with trailing CR and LF removed. It can also forward every write unchanged to a base
 * writer, and it counts the characters written. Text after the last '\n' waits in a StringBuilder
 * until later text finishes the line, or until Close or Dispose hands it over as a final line.
 * Write(string) and Write(char) feed the same buffer, so one line may be built from mixed calls.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace Obrabex.Sdx.DocumentFormat.Hashing
{
	public class LineByLineWriter : TextWriter
	{
		private Action<string> _lineWriter;
		private long _length;
		private readonly TextWriter _baseWriter;
		private readonly bool _leaveOpen;
		private readonly StringBuilder _sb = new StringBuilder();

		public LineByLineWriter() : this(null, true)
		{
		}

		public LineByLineWriter(TextWriter baseWriter, bool leaveOpen)
		{
			_baseWriter = baseWriter;
			_leaveOpen = leaveOpen;
		}

		public override Encoding Encoding
		{
			get { return Encoding.Default; }
		}

		public long CharactersWritten => _length;

		public Action<string> LineWriter
		{
			get { return _lineWriter; }
			set { _lineWriter = value; }
		}

		public override void Write(string value)
		{
			if (value == null)
				return;
			_length += value.Length;
			int oldPos = 0, pos;
			// Example: Write("a\r\nb") finds '\n' at index 2 and buffers "a\r". It then delivers
			// that as "a" and keeps "b" waiting for the next newline.
			while ((pos = value.IndexOf('\n', oldPos)) != -1)
			{
				_sb.Append(value, oldPos, pos - oldPos);
				flushLine();
				oldPos = pos + 1;
			}
			if (oldPos < value.Length)
			{
				_sb.Append(value, oldPos, value.Length - oldPos);
			}
			if (_baseWriter != null)
				_baseWriter.Write(value);
		}

		public override void Close()
		{
			if (_sb.Length > 0)
				flushLine();
			if (!_leaveOpen && _baseWriter != null)
				_baseWriter.Close();
			base.Close();
		}

		public override void Flush()
		{
			if (_baseWriter != null)
				_baseWriter.Flush();
			base.Flush();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && _sb.Length > 0)
				flushLine();
			if (disposing && !_leaveOpen && _baseWriter != null)
				_baseWriter.Dispose();
			base.Dispose(disposing);
		}

		/// <summary>
		/// Removes every trailing '\r' and '\n' before calling the callback. The buffer is cleared
		/// even when no callback is set, so that text is dropped.
		/// </summary>
		private void flushLine()
		{
			while (_sb.Length > 0)
			{
				var last = _sb[_sb.Length - 1];
				if (last != '\r' && last != '\n')
					break;
				_sb.Length--;
			}
			_lineWriter?.Invoke(_sb.ToString());
			_sb.Clear();
		}

		public override void WriteLine(string value)
		{
			Write(value);
			Write(NewLine);
		}

		public override void Write(char value)
		{
			if (_baseWriter != null)
				_baseWriter.Write(value);
			_sb.Append(value);
			_length++;
			if (value == '\n')
				flushLine();
		}
	}
}
