/*
 * Reads the input, optionally through a GZip decompressor, writes the plain bytes to the output,
 * and hashes and counts them. When an expected hash was given, the finished hash is compared with
 * it and a mismatch raises ContainerCorruptedException, but by then all data has already been
 * written to the output.
 */
using System;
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
	class DecompressAndHashFilter : IStreamFilter
	{
		AlgorithmId _algInfo;
		InputDataProperties _idp;
		readonly int _bufferSize;
		readonly byte[] _correctHash;

		public InputDataProperties InputDataProperties
		{
			get { return _idp; }
		}

		public DecompressAndHashFilter(int bufferSize, AlgorithmId algorithm, byte[] correctHash)
		{
			_algInfo = algorithm;
			_bufferSize = bufferSize;
			_idp = new InputDataProperties();
			if (correctHash != null)
			{
				// Takes its own copy, so later changes to the caller's array do not affect
				// verification.
				_correctHash = new byte[correctHash.Length];
				Buffer.BlockCopy(correctHash, 0, _correctHash, 0, correctHash.Length);
			}
		}

		public void Process(Stream input, Stream output, ICancelTrigger cancel)
		{
			byte[] buf = new byte[_bufferSize];

			using (HashAlgorithm hash = _algInfo.CreateHash())
			{
				Stream decompressorStream = null;
				try
				{
					switch (_algInfo.CompressionId)
					{
						case CompressionAlgorithmId.None:
							break;

						case CompressionAlgorithmId.GZip:
							decompressorStream = new GZipStream(input, CompressionMode.Decompress, true);
							break;

						case CompressionAlgorithmId.LZMA:
							break;

						default:
							throw new UnsupportedContainerFormatException("Unknown compression algorithm");
					}
					int bytesRead;
					// A do-while so that the last pass, with bytesRead 0, still runs: it writes
					// nothing but triggers hash finalization and verification.
					do
					{
						if (cancel != null)
							cancel.ThrowIfCancelled();

						if (decompressorStream != null)
							bytesRead = decompressorStream.Read(buf, 0, buf.Length);
						else
							bytesRead = input.Read(buf, 0, buf.Length);

						output.Write(buf, 0, bytesRead);

						_idp.Counter += bytesRead;

						// update hash calculation
						if (hash != null)
						{
							hash.TransformBlock(buf, 0, bytesRead, buf, 0);
							if (bytesRead == 0)
							{
								// close the hash calculation
								hash.TransformFinalBlock(buf, 0, 0);
								_idp.Hash = hash.Hash;
								// verify the hash
								if (_correctHash != null)
								{
									bool ok = true;
									// Every byte is compared without stopping early, and a length
									// mismatch alone fails the check.
									if (_correctHash.Length != _idp.Hash.Length)
										ok = false;
									else
										for (int i = 0; i < _correctHash.Length; i++)
											if (_correctHash[i] != _idp.Hash[i])
												ok = false;
									if (!ok)
										throw new ContainerCorruptedException();
								}
							}
						}
					} while (bytesRead > 0);
				}
				finally
				{
					// leaveOpen is true, so disposing the decompressor leaves the input stream
					// open.
					if (decompressorStream != null)
						decompressorStream.Dispose();
					Secret.Zeroize(buf);
				}
			}
		}
	}
}
