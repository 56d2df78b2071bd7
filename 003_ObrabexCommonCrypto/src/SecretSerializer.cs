/*
 * Carries a Secret through XML serialization (IXmlSerializable) and runtime serialization
 * (ISerializable) as one text value. Both WriteXml and GetObjectData go through prepare, which a
 * subclass uses to produce the secret at the protection it writes. The result is disposed
 * afterwards unless it is the held secret itself. Reading parses the text with
 * Secret.FromXmlString and uses an empty Secret in place of null. A secret that arrives
 * unprotected is protected with the shared s_protectionRead setting. SecretSerializerProtected
 * fixes the protection to write, and the XmlString variant writes unprotected secrets as "str:"
 * text.
 */
using System;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Obrabex.Common.Crypto
{
    /// <summary>Base of the XML / runtime serializers that carry a Secret.</summary>
    [Serializable]
    public abstract class SecretSerializer : IXmlSerializable, ISerializable
    {
        /// <summary>Protection given to a secret that was read in clear.</summary>
        internal static SecretProtection s_protectionRead = SecretProtection.process;

        /// <summary>
        /// Null after the parameterless constructor until readXml assigns it;
        /// SecretSerializerProtected.prepare treats null as an empty Secret.
        /// </summary>
        protected Secret _secret;

        protected SecretSerializer()
        {
        }

        protected SecretSerializer(Secret secret)
        {
            _secret = secret;
        }

        protected SecretSerializer(SerializationInfo si, StreamingContext context)
        {
            // Pairs with GetObjectData: the value stored there under "secret" is parsed back here.
            _secret = Secret.FromXmlString(si.GetString("secret")) ?? new Secret();
            if (!_secret.IsProtected && s_protectionRead != SecretProtection.none)
                _secret.Protect(s_protectionRead);
        }

        public Secret Secret => _secret;

        protected abstract Secret prepare();
        protected abstract void readXml(XmlReader reader);
        protected abstract void writeXml(XmlWriter writer, Secret secret);

        public XmlSchema GetSchema() => null;

        public void ReadXml(XmlReader reader) => readXml(reader);

        public void WriteXml(XmlWriter writer)
        {
            var secret = prepare();
            // The finally disposes a prepared copy even when writing throws, but never the held
            // _secret.
            try { writeXml(writer, secret); }
            finally { if (!ReferenceEquals(secret, _secret)) secret.Dispose(); }
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            var secret = prepare();
            try { info.AddValue("secret", secret.ToXmlString()); }
            finally { if (!ReferenceEquals(secret, _secret)) secret.Dispose(); }
        }
    }

    /// <summary>Writes the secret as "protection:base64" at a chosen protection (default userPersistent).</summary>
    [Serializable]
    public class SecretSerializerProtected : SecretSerializer
    {
        /// <summary>
        /// Defaults to userPersistent and only the two-argument constructor replaces it, so
        /// SecretSerializerXmlBinary always writes userPersistent.
        /// </summary>
        protected readonly SecretProtection _protection = SecretProtection.userPersistent;

        public SecretSerializerProtected()
        {
        }

        public SecretSerializerProtected(Secret secret) : base(secret)
        {
        }

        public SecretSerializerProtected(Secret secret, SecretProtection protection) : base(secret)
        {
            _protection = protection;
        }

        protected SecretSerializerProtected(SerializationInfo si, StreamingContext context) : base(si, context)
        {
        }

        protected override Secret prepare()
        {
            // Works on a copy so that protecting or unprotecting never changes the held _secret;
            // WriteXml and GetObjectData dispose this copy afterwards.
            var copy = (_secret ?? new Secret()).Copy();
            return _protection == SecretProtection.none ? copy.Unprotect() : copy.Protect(_protection);
        }

        protected override void readXml(XmlReader reader)
        {
            var text = reader.ReadElementContentAsString();
            _secret = Secret.FromXmlString(text) ?? new Secret();
            // Zeroize gets the raw text only after FromXmlString has parsed it.
            Secret.Zeroize(text);
            if (!_secret.IsProtected && s_protectionRead != SecretProtection.none)
                _secret.Protect(s_protectionRead);
        }

        protected override void writeXml(XmlWriter writer, Secret secret)
        {
            writer.WriteString(secret.ToXmlString());
        }
    }

    /// <summary>Text form: unprotected secrets are written as readable text ("str:" prefix).</summary>
    [Serializable]
    public class SecretSerializerXmlString : SecretSerializerProtected
    {
        public SecretSerializerXmlString()
        {
        }

        public SecretSerializerXmlString(Secret secret) : base(secret)
        {
        }

        public SecretSerializerXmlString(Secret secret, SecretProtection protection) : base(secret, protection)
        {
        }

        protected override void writeXml(XmlWriter writer, Secret secret)
        {
            // An unprotected copy, such as prepare gives with protection none, is written as
            // "str:" followed by its readable text.
            if (secret.IsProtected)
                base.writeXml(writer, secret);
            else
                writer.WriteString("str:" + secret.ToUnprotectedString());
        }
    }

    /// <summary>Binary form: the protected bytes as base64.</summary>
    [Serializable]
    public class SecretSerializerXmlBinary : SecretSerializerProtected
    {
        public SecretSerializerXmlBinary()
        {
        }

        public SecretSerializerXmlBinary(Secret secret) : base(secret)
        {
        }
    }
}
