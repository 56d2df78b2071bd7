using System.IO;
using SevenZip;
using SevenZip.Compression.LZMA;
using Obrabex.Sdx.Container.Streams;

namespace Obrabex.Sdx.Container.Details
{
	/// <summary>
	/// Lets cancellation throw out of the LZMA Code call through the progress callback.
	/// </summary>
	class SevenZipProgress : ICodeProgress
	{
		private readonly ICancelTrigger _t;

		public SevenZipProgress(ICancelTrigger t)
		{
			_t = t;
		}
		#region ICodeProgress members
		public void SetProgress(long inSize, long outSize)
		{
			if (_t != null)
				_t.ThrowIfCancelled();
		}
		#endregion
	}

	/// <summary>
	/// Stream compression filter for compressing with the 7-Zip LZMA library
	/// </summary>
	class SevenZipCompressFilter : IStreamFilter
	{
		public void Process(Stream input, Stream output, ICancelTrigger cancel)
		{
			var propIDs = new CoderPropID[]
											{
												CoderPropID.DictionarySize,
												CoderPropID.PosStateBits,
												CoderPropID.LitContextBits,
												CoderPropID.LitPosBits,
												CoderPropID.Algorithm,
												CoderPropID.NumFastBytes,
												CoderPropID.MatchFinder, // bt3 or bt4
												CoderPropID.EndMarker
											};
			// Values pair by position with propIDs, so both arrays must keep the same order. 1 <<
			// 15 is a 32768-byte dictionary.
			object[] properties = new object[]
											{
												1 << 15,
												2,
												3,
												0,
												2,
												128,
												"bt4",
												true
											};
			var encoder = new Encoder();
			encoder.SetCoderProperties(propIDs, properties);

			// write the properties to output with encoder.WriteCoderProperties
			encoder.WriteCoderProperties(output);
			// encode the rest with the simpler Lzma.Encoder.Code method, used for decompression with the LZMA library
			encoder.Code(input, output, -1, -1, null);
		}
	}
}
