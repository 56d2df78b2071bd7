/*
 * Encrypts a stream: it draws a random IV the size of one cipher block, writes that IV encrypted
 * as a single block with the key, then encrypts the input in place in block-aligned chunks and
 * ends with a final transform. Without a cryptor for the algorithm the input is copied unchanged.
 * The buffer and the plain IV bytes are wiped afterwards.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Obrabex.Common.Crypto;
using Obrabex.Sdx.Container.Streams;

namespace Obrabex.Sdx.Container.Details
{
	/// <summary>
	/// Stream processing filter allowing for data encryption
	/// </summary>
	class EncryptorFilter : IStreamFilter
	{
		readonly int _bufferSize;
		readonly Secret _key;
		readonly EncryptionAlgorithmId _encrAlgId;

		public EncryptorFilter(int bufferSize, EncryptionAlgorithmId encrAlgId, Secret key)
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
				int blockSize = AlgorithmId.GetBlockSize(_encrAlgId);
				try
				{
					buf = new byte[_bufferSize];
					using (ICryptoTransform cryptoTransform = createEncryptorAndWriteIV(crypto, output))
					{
						int bytesRead;
						int bufPtr = 0;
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
									// Only whole blocks are encrypted; with a 16-byte block, 40
									// buffered bytes encrypt 32 and carry 8 to the next read.
									leftToCrypt = (leftToCrypt / blockSize) * blockSize;
									if (leftToCrypt > 0)
									{
										int bytesWritten = cryptoTransform.TransformBlock(buf, 0, leftToCrypt, buf, 0);
										output.Write(buf, 0, bytesWritten);
									}
								}
								else
									output.Write(buf, 0, leftToCrypt);
								// Leftover bytes are moved to the front before bufPtr shrinks,
								// since the copy length uses the old bufPtr.
								Buffer.BlockCopy(buf, leftToCrypt, buf, 0, bufPtr - leftToCrypt);
								bufPtr -= leftToCrypt;
							}
						}

						if (cancel != null)
							cancel.ThrowIfCancelled();

						if (cryptoTransform != null)
						{
							// finalise encryption
							byte[] encrData = cryptoTransform.TransformFinalBlock(buf, 0, bufPtr);
							output.Write(encrData, 0, encrData.Length);
						}
					}
				}
				finally
				{
					if (buf != null)
						Secret.Zeroize(buf);
				}
			}
		}

		ICryptoTransform createEncryptorAndWriteIV(SymmetricAlgorithm crypto, Stream output)
		{
			if (crypto == null)
				return null;

			Secret iv = null;
			byte[] ivData = null;
			try
			{
				// make IV for CBC mode
				iv = Secret.FromRandomBytes(AlgorithmId.GetBlockSize(_encrAlgId));
				ivData = iv.Unprotect().DataToArray();

				// encrypt IV and write it to output
				byte[] encrIv = CryptoUtil.ProcessSingleBlock(crypto, true, _key, ivData);
				// Exactly one block is written, which is what the decryption filter reads back
				// before decrypting.
				output.Write(encrIv, 0, iv.Length);

				// fire up encryption stream
				return CryptoUtil.CreateCryptor(crypto, true, _key, ivData);
			}
			finally
			{
				if (iv != null)
					iv.Dispose();
				Secret.Zeroize(ivData);
			}
		}
	}
}
