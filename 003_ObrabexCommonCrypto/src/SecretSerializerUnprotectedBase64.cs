/*
 * Configures SecretSerializerProtected with SecretProtection.none, and every constructor only
 * forwards to the base class, including the one used for deserialization.
 */
namespace Obrabex.Common.Crypto
{
	using System;
	using System.Runtime.Serialization;

	[Serializable]
	public class SecretSerializerUnprotectedBase64 : SecretSerializerProtected
	{
		public SecretSerializerUnprotectedBase64()
		{
		}

		/// <summary>
		/// Protection is always none here.
		/// </summary>
		public SecretSerializerUnprotectedBase64(Secret secret)
			: base(secret, SecretProtection.none)
		{
		}

		protected SecretSerializerUnprotectedBase64(SerializationInfo si, StreamingContext context)
			: base(si, context)
		{
		}
	}
}
