/*
 * Decrypts a stream produced by the matching encryption filter: it first reads one encrypted IV
 * block and decrypts it with the key, then decrypts the rest in block-aligned chunks, carrying any
 * partial cipher block over to the next read. If the algorithm yields no cryptor, the data is
 * copied unchanged. Both buffers and the IV are wiped afterwards.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Obrabex.Common.Crypto;
using Obrabex.Sdx.Container.Streams;

namespace Obrabex.Sdx.Container.Details
{
	/// <summary>
	/// Stream processing filter allowing for data decryption
	/// </summary>
	class DecryptorFilter : IStreamFilter
	{
		readonly int _bufferSize;
		readonly Secret _key;
		readonly EncryptionAlgorithmId _encrAlgId;

		public DecryptorFilter(int bufferSize, EncryptionAlgorithmId encrAlgId, Secret key)
		{
			_bufferSize = bufferSize;
			_key = key;
			_encrAlgId = encrAlgId;
		}

		public void Process(Stream input, Stream output, ICancelTrigger cancel)
		{
			using (SymmetricAlgorithm crypto = AlgorithmId.CreateCryptor(_encrAlgId))
			{
				byte[] buf = null;
				byte[] outBuf = null;
				try
				{
					buf = new byte[_bufferSize];
					outBuf = new byte[_bufferSize];
					using (ICryptoTransform cryptoTransform = createDecryptorAndReadIV(crypto, input, cancel))
					{
						int bytesRead;
						int bufPtr = 0;
						int blockSize = AlgorithmId.GetBlockSize(_encrAlgId);
						// Reads append after any leftover bytes at bufPtr, so a partial block is
						// completed by the next read.
						while ((bytesRead = input.Read(buf, bufPtr, buf.Length - bufPtr)) > 0)
						{
							if (cancel != null)
								cancel.ThrowIfCancelled();

							bufPtr += bytesRead;
							int leftToCrypt = bufPtr;
							if (leftToCrypt > 0)
							{
								if (cryptoTransform != null)
								{
									// Only whole blocks go to TransformBlock; with a 16-byte block
									// and 100 buffered bytes, 96 are decrypted and 4 are moved to
									// the front of buf for the next round.
									leftToCrypt = (leftToCrypt / blockSize) * blockSize;
									if (leftToCrypt != 0)
									{
										int bytesWritten = cryptoTransform.TransformBlock(buf, 0, leftToCrypt, outBuf, 0);
										// Writes the returned count, which can be less than
										// leftToCrypt because the transform may hold back data
										// until the final block.
										output.Write(outBuf, 0, bytesWritten);
									}
								}
								else
									output.Write(buf, 0, leftToCrypt);
								bufPtr -= leftToCrypt;
								Buffer.BlockCopy(buf, leftToCrypt, buf, 0, bufPtr);
							}
						}

						if (cancel != null)
							cancel.ThrowIfCancelled();

						if (cryptoTransform != null)
						{
							// finalise decryption
							byte[] decrData = cryptoTransform.TransformFinalBlock(buf, 0, bufPtr);
							output.Write(decrData, 0, decrData.Length);
						}
					}
				}
				finally
				{
					if (buf != null)
						Secret.Zeroize(buf);
					if (outBuf != null)
						Secret.Zeroize(outBuf);
				}
			}
		}

		ICryptoTransform createDecryptorAndReadIV(SymmetricAlgorithm crypto, Stream input, ICancelTrigger cancel)
		{
			if (crypto == null)
				return null;

			byte[] iv = new byte[AlgorithmId.GetBlockSize(_encrAlgId)];
			try
			{
				// read encrypted IV and decrypt it
				byte[] encrIV = new byte[iv.Length];
				Streams.Util.ReadBuffer(input, encrIV, 0, encrIV.Length, cancel, false);
				iv = CryptoUtil.ProcessSingleBlock(crypto, false, _key, encrIV);

				// fire up decryption stream
				return CryptoUtil.CreateCryptor(crypto, false, _key, iv);
			}
			finally
			{
				Secret.Zeroize(iv);
			}
		}
	}
}
