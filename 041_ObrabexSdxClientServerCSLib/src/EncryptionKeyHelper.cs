using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Obrabex.Common.Crypto;
using Obrabex.Sdx.ClientServer.CommonData;

namespace Obrabex.Sdx.ClientServer.CSLib
{
	/// <summary>
	/// Packed keys: one EncryptionAlgorithm byte followed by the key bytes (the form KeyManager reads).
	/// </summary>
	public static class EncryptionKeyHelper
	{
		public static Secret PackKey(EncryptionAlgorithm algorithm, Secret key)
		{
			using (var plain = key.Copy().Unprotect())
			{
				var raw = plain.ToArray();
				var packed = new byte[raw.Length + 1];
				packed[0] = (byte)algorithm;
				Buffer.BlockCopy(raw, 0, packed, 1, raw.Length);
				Secret.Zeroize(raw);
				var result = Secret.FromByteArray(packed).Protect();
				Secret.Zeroize(packed);
				return result;
			}
		}

		/// <summary>A new random packed key; Auto means AES-256 CBC.</summary>
		public static Secret GeneratePackedKey(EncryptionAlgorithm algorithm)
		{
			if (algorithm == EncryptionAlgorithm.Auto)
				algorithm = EncryptionAlgorithm.Aes256Cbc;
			using (var key = Secret.FromRandomBytes(algorithm == EncryptionAlgorithm.Aes128Cbc ? 16 : 32))
			{
				return PackKey(algorithm, key);
			}
		}

		/// <summary>Decrypts a key encryption key with the certificate's RSA private key (OAEP).</summary>
		public static Secret DecryptWithCertificate(X509Certificate2 certificate, Secret encrypted)
		{
			using (var rsa = certificate.GetRSAPrivateKey())
			using (var data = encrypted.Copy().Unprotect())
			{
				var plain = rsa.Decrypt(data.ToArray(), RSAEncryptionPadding.OaepSHA1);
				var result = Secret.FromByteArray(plain).Protect();
				Secret.Zeroize(plain);
				return result;
			}
		}
	}
}
