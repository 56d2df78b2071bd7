/*
 * Adapts the LZMA SDK's Encoder and Decoder calling pattern to SharpCompress's LzmaStream. The
 * encoder keeps one LzmaStream between WriteCoderProperties and Code, so the five property bytes
 * written first describe the same stream that Code then fills. Code disposes that stream and
 * clears the field, so each encoding needs the pair again, or Code builds a fresh stream. The
 * decoder takes the property bytes, then copies the decoded LZMA data to the output in
 * buffer-sized chunks.
 */
using System;
using System.IO;
using SharpCompress.Compressors.LZMA;

// The LZMA SDK names used by the SevenZip filters, served by SharpCompress's LZMA coder.
namespace SevenZip
{
	public interface ICodeProgress
	{
		void SetProgress(long inSize, long outSize);
	}

	public enum CoderPropID
	{
		DefaultProp, DictionarySize, UsedMemorySize, Order, BlockSize, PosStateBits, LitContextBits,
		LitPosBits, NumFastBytes, MatchFinder, MatchFinderCycles, NumPasses, Algorithm, NumThreads, EndMarker
	}
}

namespace SevenZip.Compression.LZMA
{
	public class Encoder
	{
		/// <summary>
		/// Defaults are a 1 &lt;&lt; 22 = 4,194,304-byte dictionary and 32 fast bytes, used unless
		/// SetCoderProperties overrides them.
		/// </summary>
		int _dictionary = 1 << 22;
		int _numFastBytes = 32;
		LzmaStream _stream;

		public void SetCoderProperties(CoderPropID[] propIDs, object[] properties)
		{
			for (int i = 0; i < propIDs.Length; i++)
			{
				// Only DictionarySize and NumFastBytes are kept and other ids are ignored; each
				// value must be a boxed int, or the cast throws.
				if (propIDs[i] == CoderPropID.DictionarySize)
					_dictionary = (int)properties[i];
				else if (propIDs[i] == CoderPropID.NumFastBytes)
					_numFastBytes = (int)properties[i];
			}
		}

		/// <summary>Writes the 5 property bytes that Decoder.SetDecoderProperties takes.</summary>
		public void WriteCoderProperties(Stream output)
		{
			// KeepOpen stops disposal of the LZMA stream from closing output.
			_stream = new LzmaStream(new LzmaEncoderProperties(true, _dictionary, _numFastBytes), false, new KeepOpen(output));
			output.Write(_stream.Properties, 0, 5);
		}

		public void Code(Stream input, Stream output, long inSize, long outSize, ICodeProgress progress)
		{
			if (_stream == null)
				_stream = new LzmaStream(new LzmaEncoderProperties(true, _dictionary, _numFastBytes), false, new KeepOpen(output));
			// Disposing the LzmaStream finishes the encoded data; this encoder does not use
			// inSize, outSize or progress.
			using (_stream)
				input.CopyTo(_stream);
			_stream = null;
		}
	}

	public class Decoder
	{
		byte[] _properties;

		public void SetDecoderProperties(byte[] properties)
		{
			// A copy is kept, so later changes to the caller's array don't affect decoding.
			_properties = (byte[])properties.Clone();
		}

		public void Code(Stream input, Stream output, long inSize, long outSize, ICodeProgress progress)
		{
			using (var lzma = new LzmaStream(_properties, input, inSize, outSize))
			{
				var buf = new byte[81920];
				int n;
				long total = 0;
				while ((n = lzma.Read(buf, 0, buf.Length)) > 0)
				{
					output.Write(buf, 0, n);
					total += n;
					if (progress != null)
						progress.SetProgress(-1, total);
				}
			}
		}
	}

	/// <summary>Passes writes on and leaves the inner stream open when closed.</summary>
	class KeepOpen : Stream
	{
		readonly Stream _inner;
		public KeepOpen(Stream inner) { _inner = inner; }
		public override bool CanRead { get { return false; } }
		public override bool CanSeek { get { return false; } }
		public override bool CanWrite { get { return true; } }
		public override long Length { get { throw new NotSupportedException(); } }
		public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
		public override void Flush() { }
		public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
		public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
		public override void SetLength(long value) { throw new NotSupportedException(); }
		public override void Write(byte[] buffer, int offset, int count) { _inner.Write(buffer, offset, count); }
	}
}
