/*
 * Serializes a secret to XML as its plain string form: prepare hands writeXml an unprotected
 * secret, and readXml parses the element text back and then reprotects it by the shared read
 * setting.
 */
namespace Obrabex.Common.Crypto
{
	using System;
	using System.Xml;
	using System.Runtime.Serialization;

	[Serializable]
	public class SecretSerializerUnprotectedString : SecretSerializer
	{
		public SecretSerializerUnprotectedString()
		{
		}

		public SecretSerializerUnprotectedString(Secret secret) : base(secret)
		{
		}

		protected SecretSerializerUnprotectedString(SerializationInfo si, StreamingContext context) : base(si, context)
		{
		}

		protected override Secret prepare()
		{
			if (_secret.IsProtected)
			{
				return _secret.Copy().Unprotect();
			}
			return _secret;
		}

		protected override void readXml(XmlReader reader)
		{
			string secretString = reader.ReadElementContentAsString();

			_secret = Secret.FromString(secretString);

			Secret.Zeroize(secretString);

			// The static s_protectionRead is shared by all serializers, so changing it affects
			// every later read; none leaves the parsed secret as it is.
			if (SecretSerializer.s_protectionRead != SecretProtection.none)
			{
				_secret.Protect(SecretSerializer.s_protectionRead);
			}
		}

		protected override void writeXml(XmlWriter writer, Secret secret)
		{
			writer.WriteString(secret.ToUnprotectedString());
		}
	}
}
