using System;
using System.Security.Cryptography;
using Obrabex.Common.Crypto;
using Obrabex.Sdx.Container.Streams;

namespace Obrabex.Sdx.Container.Details
{
	/// <summary>
	/// Special filter class for encrypting stuff using envelope encryption.
	/// Data in envelopes is encrypted sector by sector
	/// Encryption key used here is the same as key used to encrypt final envelope, and it's recoverable from the envelope
	/// </summary>
	public class EnvelopeEncryptFilter : IStreamFilter
	{
		Secret _envelopeKey;
		EncryptionAlgorithmId _encryptionAlgorithm;
		byte[] _extraData;

		/// <summary>
		/// The key is copied so the caller may dispose its own Secret. envelopeData is kept by
		/// reference.
		/// </summary>
		public EnvelopeEncryptFilter(byte[] envelopeData, Secret envelopeKey, EncryptionAlgorithmId encrAlgId)
		{
			_envelopeKey = envelopeKey.Copy();
			_encryptionAlgorithm = encrAlgId;
			_extraData = envelopeData;
		}

		/// <summary>
		/// Input must be seekable, since Length and Position are used. The headers are rewritten
		/// with envelope info, and the rest is encrypted sector by sector.
		/// </summary>
		public void Process(System.IO.Stream input, System.IO.Stream output, ICancelTrigger cancel)
		{
			if (cancel != null)
				cancel.ThrowIfCancelled();

			// we need to have unencrypted data chunk header here
			DataChunkHeader header = DataChunkHeader.Read(input);
			// Accepts only an unencrypted-header chunk that carries no encryption yet.
			if ((header.Magic != 17491) 
				|| ((header.Type != ChunkType.UnencryptedHeader)
					&& (header.Type != ChunkType.UnencryptedHeaderWithExtensions))
				|| (header.Algorithm.EncryptionId != 0))
				throw new UnsupportedContainerFormatException();

			// read unencrypted header
			ContainerUnencryptedHeader unencrHeader = ContainerUnencryptedHeader.Read(input);

			// add data to unencrypted header
			EnvelopeReserved envelope = new EnvelopeReserved();
			envelope.EncryptionId = _encryptionAlgorithm;
			envelope.SectorSizePower2 = 10;
			// Power 10 gives 1024-byte sectors. Example: 2500 bytes left gives SectorCount 3 and
			// LastSectorSize 452, while 2048 bytes gives 2 and 0.
			int sectorSize = 1 << envelope.SectorSizePower2;
			long bytesLeft = input.Length - input.Position;
			envelope.SectorCount = (bytesLeft + sectorSize - 1) / sectorSize;
			envelope.LastSectorSize = (UInt16)(bytesLeft % sectorSize);
			envelope.EnvelopeData = _extraData;
			envelope.OriginalChunkType = header.Type;
			// The original type is kept in the envelope, and the rewritten header is marked as
			// enveloped.
			header.Type = ChunkType.EnvelopedUnencryptedHeader;
			unencrHeader.Envelope = envelope;

			// re-write the header and unencrypted data
			header.Write(output);
			unencrHeader.Write(output);

			if (cancel != null)
				cancel.ThrowIfCancelled();

			// encrypt the remaining data, deriving the sector IVs from the sha256 hash of the key
			byte[] key;
			using (Secret plainKey = _envelopeKey.Copy().Unprotect())
				key = plainKey.ToArray();
			byte[] encrKey;
			using (var hash = AlgorithmId.CreateHash(HashAlgorithmId.Sha256))
				encrKey = hash.ComputeHash(key);
			Secret.Zeroize(key);

			byte[] buf = new byte[sectorSize];
			using (SymmetricAlgorithm crypto = AlgorithmId.CreateCryptor(envelope.EncryptionId))
			{
				for (long sectorNr = 0; sectorNr < envelope.SectorCount; sectorNr++)
				{
					// Compose the IV from the key hash XOR'ed with the sector's number
					// (least significant byte first), so that the same data in different
					// sectors is encrypted differently
					byte[] iv = new byte[crypto.BlockSize / 8];
					Buffer.BlockCopy(encrKey, 0, iv, 0, Math.Min(iv.Length, encrKey.Length));
					int ivPtr = 0;
					// Example: sector 258 (0x0102) gives iv[0] ^= 0x02 and iv[1] ^= 0x01. Sector 0
					// uses the hash bytes unchanged.
					for (long blNr = sectorNr; blNr != 0; blNr = blNr >> 8)
						iv[ivPtr++] ^= (byte)(blNr & 0xFF);

					// we need to have sectorSize buffer for all sectors except the last one
					// last one might have been shorten so we need to handle that differently
					// (LastSectorSize 0: the data ends on a sector boundary, the last sector is full)
					int currentSectorSize = sectorSize;
					// Example: LastSectorSize 452 with 16-byte blocks gives (452+15)/16*16 = 464
					// bytes encrypted and written.
					if (sectorNr == envelope.SectorCount-1 && envelope.LastSectorSize != 0)
						// calculate last sector size rounded UP to the full cipher block
						currentSectorSize = (envelope.LastSectorSize + (crypto.BlockSize / 8) - 1) / 
							(crypto.BlockSize / 8) * (crypto.BlockSize / 8);

					// read the sector size to fill our reader buffer
					// (buf size is sectorSize so that's OK)
					ivPtr = 0;
					int bytesRead;
					// Fills buf until currentSectorSize bytes are present or the input ends. ivPtr
					// is reused here as the fill offset.
					while ((bytesRead = input.Read(buf, ivPtr, currentSectorSize - ivPtr)) != 0)
						ivPtr += bytesRead;
					
					// encrypt in place, input and output use the same buffer
					using (ICryptoTransform cryptoTransform = 
							CryptoUtil.CreateCryptor(crypto, true, _envelopeKey, iv))
					{
						bytesRead = cryptoTransform.TransformBlock(buf, 0, currentSectorSize, buf, 0);
						// Every sector length is a whole number of blocks, so the transform must
						// return all of it.
						if (bytesRead != currentSectorSize)
							throw new ContainerCorruptedException();
						
						output.Write(buf, 0, currentSectorSize);
					}

					if (cancel != null)
						cancel.ThrowIfCancelled();
				}
			}
		}
	}
}
