using Obrabex.Common.Crypto;
using System;

namespace Obrabex.Sdx.ClientServer.CSLib
{
	/// <summary>
	/// Key and keyId passed as a input parameter to encrypt and subsequently decrypt a record attachment.
	/// </summary>
	public sealed class PackedKeyWithId : IDisposable
	{
		public string KeyId { get; }
		public Secret PackedKey { get; }
		
		public PackedKeyWithId(string keyId, Secret keyValue)
		{
			KeyId = keyId;
			PackedKey = keyValue;
		}

		public override string ToString() => $"PackedKeyWithId({KeyId})";

		/// <summary>
		/// Disposing releases the key secret; KeyId stays readable afterwards.
		/// </summary>
		public void Dispose() => PackedKey?.Dispose();
	}
}
