/*
 * Wraps a TextReader and adds to Length every character it hands out through Read or ReadLine.
 * leaveOpen decides whether closing or disposing the wrapper also closes the wrapped reader.
 */
using System.IO;

namespace Obrabex.Sdx.DocumentFormat.Hashing
{
	public class CountingTextReader : TextReader
	{
        public long Length { get; private set; }

		private readonly TextReader _base;
		private readonly bool _leaveOpen;

		public CountingTextReader(TextReader text, bool leaveOpen)
		{
			_base = text;
			_leaveOpen = leaveOpen;
		}

		public override int Read()
		{
			var ret = _base.Read();
			if (ret != -1)
				Length++;
			return ret;
		}

		public override int Read(char[] buffer, int index, int count)
		{
			var charsRead = _base.Read(buffer, index, count);
			Length += charsRead;
			return charsRead;
		}

        public override string ReadLine()
        {
            var value = _base.ReadLine();
            // ReadLine strips the line terminator, so only the line's own characters are counted.
            // A null at end of input adds nothing.
            if (value != null)
				Length += value.Length;
            return value;
        }

        public override void Close()
		{
			if (!_leaveOpen)
				_base.Close();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && !_leaveOpen)
				_base.Dispose();
		}
	}
}
