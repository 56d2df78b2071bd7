/*
 * Copies the input stream to the output in buffer-sized reads, optionally through a GZip
 * compressor, while hashing the uncompressed bytes and counting them in InputDataProperties. The
 * hash is only set if Process returns normally, and the read buffer is wiped whatever the outcome.
 */
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using Obrabex.Common.Crypto;
using Obrabex.Sdx.Container.Streams;

namespace Obrabex.Sdx.Container.Details
{
	/// <summary>
	/// Stream processing filter allowing easy calculation of data integrity hashes
	/// </summary>
	class CompressAndHashFilter : IStreamFilter
	{
		AlgorithmId _algInfo;
		InputDataProperties _idp;
		readonly int _bufferSize;

		public CompressAndHashFilter(int bufferSize, AlgorithmId algorithm)
		{
			_algInfo = algorithm;
			_bufferSize = bufferSize;
			_idp = new InputDataProperties();
		}

		public InputDataProperties InputDataProperties
		{
			get { return _idp; }
		}

		public void Process(Stream input, Stream output, ICancelTrigger cancel)
		{
			var buf = new byte[_bufferSize];
			Stream compressorStream = null;
			using (HashAlgorithm hash = _algInfo.CreateHash())
			{
				try
				{
					switch (_algInfo.CompressionId)
					{
						case CompressionAlgorithmId.None:
							break;

						case CompressionAlgorithmId.GZip:
							// leaveOpen is true, so disposing the compressor in the finally block
							// flushes its remaining compressed bytes without closing the caller's
							// output stream.
							compressorStream = new GZipStream(output, CompressionMode.Compress, true);
							break;

						case CompressionAlgorithmId.LZMA:
							compressorStream = null;
							break;

						default:
							throw new UnsupportedContainerFormatException("Unknown compression algorithm");
					}
					int bytesRead;
					while ((bytesRead = input.Read(buf, 0, buf.Length)) > 0)
					{
						if (cancel != null)
							cancel.ThrowIfCancelled();

						if (compressorStream != null)
							compressorStream.Write(buf, 0, bytesRead);
						else
							output.Write(buf, 0, bytesRead);

						// update hash calculation
						if (hash != null)
							hash.TransformBlock(buf, 0, bytesRead, buf, 0);

						// Counter sums raw input bytes, not compressed output; reads of 4096, 4096
						// and 100 bytes give 8292.
						_idp.Counter += bytesRead;
					}
				}
				finally
				{
					if (compressorStream != null)
						compressorStream.Dispose();
					Secret.Zeroize(buf);
				}
				// close the hash calculation
				if (hash != null)
				{
					// A zero-length final block, so it does not matter that buf was already
					// zeroized; this step is skipped if the loop threw.
					hash.TransformFinalBlock(buf, 0, 0);
					_idp.Hash = hash.Hash;
				}
			}
		}
	}
}
