using System.IO;
using SevenZip.Compression.LZMA;
using Obrabex.Sdx.Container.Streams;

namespace Obrabex.Sdx.Container.Details
{
	/// <summary>
	/// Stream decompression filter for decompressing with the 7-Zip LZMA library
	/// </summary>
	class SevenZipDecompressFilter : IStreamFilter
	{
		public void Process(Stream input, Stream output, ICancelTrigger cancel)
		{
			// read the decoder configuration (5 bytes added by the encoder)
			byte[] properties = new byte[5];
			Streams.Util.ReadBuffer(input, properties, 0, properties.Length, cancel, false);

			var decoder = new Decoder();
			decoder.SetDecoderProperties(properties);
			// Sizes of -1 decode until the end marker. The progress callback lets cancellation
			// interrupt decoding.
			decoder.Code(input, output, -1, -1, new SevenZipProgress(cancel));
		}
	}
}
