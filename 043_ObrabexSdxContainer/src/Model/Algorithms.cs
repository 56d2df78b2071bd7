/*
 * Defines the ids of the hash, compression and encryption algorithms a container records for each
 * stream and for its header, and maps those ids to .NET objects. AlgorithmId bundles the three
 * ids, creates the hash and the AES cryptor they name, and reads and writes itself as six bytes.
 * Encryption ids carry flags above the low byte, and every size and cryptor lookup masks those
 * flags off.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Obrabex.Common.Crypto;

namespace Obrabex.Sdx.Container
{
	public enum HashAlgorithmId : byte
	{
		None = 0,
		MD5 = 1,
		Sha256 = 2,
		/// <summary>
		/// An alias with the same value, so both names parse to and compare as one id.
		/// </summary>
		SHA256 = Sha256,
		Sha512 = 3,
	}

	public enum CompressionAlgorithmId : byte
	{
		None = 0,
		Uncompressed = None,
		GZip = 1,
		LZMA = 2,
		Deflate = 3,
		Compliant = 4,
	}

	/// <summary>Low byte: the cipher (values of ClientServer EncryptionAlgorithm); higher bits: flags.</summary>
	[Flags]
	public enum EncryptionAlgorithmId
	{
		None = 0,
		Aes256Cbc = 0x07,
		Aes128Cbc = 0x08,
		Aes256Ofb = 0x09,
		KdfStep2 = 0x100,
		Budget = 0x200,
	}

	public enum KeyOperation
	{
		Protect,
		Verify,
	}

	/// <summary>Hash, compression and encryption applied to one stream or to the header.</summary>
	public struct AlgorithmId
	{
		public AlgorithmId(HashAlgorithmId hashId, CompressionAlgorithmId compressionId, EncryptionAlgorithmId encryptionId)
		{
			HashId = hashId;
			CompressionId = compressionId;
			EncryptionId = encryptionId;
		}

		public HashAlgorithmId HashId { get; set; }
		public CompressionAlgorithmId CompressionId { get; set; }
		public EncryptionAlgorithmId EncryptionId { get; set; }

		public static AlgorithmId PlainText
		{
			get { return new AlgorithmId(HashAlgorithmId.None, CompressionAlgorithmId.None, EncryptionAlgorithmId.None); }
		}

		public HashAlgorithm CreateHash()
		{
			return CreateHash(HashId);
		}

		public static HashAlgorithm CreateHash(HashAlgorithmId id)
		{
			switch (id)
			{
				// No hash gives null, so callers must check before hashing.
				case HashAlgorithmId.None: return null;
				case HashAlgorithmId.MD5: return CryptoFactory.CreateMD5();
				case HashAlgorithmId.Sha256: return CryptoFactory.CreateSHA256();
				case HashAlgorithmId.Sha512: return SHA512.Create();
				default: throw new UnsupportedContainerFormatException("Unknown hash algorithm");
			}
		}

		static EncryptionAlgorithmId cipher(EncryptionAlgorithmId id)
		{
			// Keeps only the low byte: Aes256Cbc | KdfStep2 is 0x107, which masks to 0x07 and so
			// gets a 32-byte key.
			return id & (EncryptionAlgorithmId)0xFF;
		}

		/// <summary>AES for the cipher id: CBC (PKCS7) for the CBC ids, OFB on AES-ECB for Aes256Ofb.</summary>
		public static SymmetricAlgorithm CreateCryptor(EncryptionAlgorithmId id)
		{
			if (cipher(id) == EncryptionAlgorithmId.None)
				return null;
			if (cipher(id) == EncryptionAlgorithmId.Aes256Ofb)
				return new Details.OfbAlgorithm(GetKeySize(id) * 8);
			SymmetricAlgorithm aes = CryptoFactory.CreateAES();
			// Only the key size is set here; mode and padding stay at the AES object's defaults.
			aes.KeySize = GetKeySize(id) * 8;
			return aes;
		}

		/// <summary>Cipher block size in bytes (0 without encryption).</summary>
		public static int GetBlockSize(EncryptionAlgorithmId id)
		{
			return cipher(id) == EncryptionAlgorithmId.None ? 0 : 16;
		}

		/// <summary>Key size in bytes (0 without encryption).</summary>
		public static int GetKeySize(EncryptionAlgorithmId id)
		{
			// An unknown low byte throws even when the flag bits are valid.
			switch (cipher(id))
			{
				case EncryptionAlgorithmId.None: return 0;
				case EncryptionAlgorithmId.Aes256Cbc:
				case EncryptionAlgorithmId.Aes256Ofb: return 32;
				case EncryptionAlgorithmId.Aes128Cbc: return 16;
				default: throw new UnsupportedContainerFormatException("Unknown encryption algorithm");
			}
		}

		internal static AlgorithmId Read(BinaryReader r)
		{
			// One byte each for hash and compression, then a four-byte int for encryption so the
			// flags survive; Write must keep this order.
			return new AlgorithmId((HashAlgorithmId)r.ReadByte(), (CompressionAlgorithmId)r.ReadByte(), (EncryptionAlgorithmId)r.ReadInt32());
		}

		internal void Write(BinaryWriter w)
		{
			w.Write((byte)HashId);
			w.Write((byte)CompressionId);
			w.Write((int)EncryptionId);
		}
	}
}
