/*
 * Builds the WS-Security SOAP header that proxy calls send. It carries either a username token or
 * a SAML assertion element, and the server may send back a Timestamp. Both filled constructors set
 * MustUnderstand, so the receiver must process the header or fault. ValidateClass uses reflection
 * to check a proxy type and records each type that passes, so the reflection runs once per type.
 * UsernameToken keeps the password as a Secret and turns it into text only when the serializer
 * reads the Password property.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Serialization;
using Obrabex.Common.Crypto;

namespace Obrabex.Sdx.ClientServer.CSLib.WS
{
	/// <summary>
	/// WS-Security header: a UsernameToken (password written through SecretSerializerXmlContext) or a
	/// SAML assertion, plus the Timestamp the server may return.
	/// </summary>
	[Serializable]
	[XmlRoot("Security", Namespace = WsseNamespace)]
	public class SecurityHeader : SoapHeader
	{
		public const string WsseNamespace = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
		public const string WsuNamespace = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";

		/// <summary>
		/// Holds the proxy types that have passed ValidateClass. The stored value is always true;
		/// only the presence of the key matters.
		/// </summary>
		private static readonly ConcurrentDictionary<Type, bool> s_validated = new ConcurrentDictionary<Type, bool>();

		public SecurityHeader()
		{
		}

		public SecurityHeader(string userName, Secret password)
		{
			UsernameToken = new UsernameToken { UserName = userName, PasswordSecret = password };
			MustUnderstand = true;
		}

		public SecurityHeader(byte[] samlAssertion)
		{
			// A null resolver stops the load from fetching any DTD or external entity that the
			// assertion refers to.
			var doc = new XmlDocument { XmlResolver = null };
			doc.Load(new System.IO.MemoryStream(samlAssertion, false));
			// Only the root element is kept; XmlAnyElement writes it unchanged as a child of the
			// Security element.
			Assertion = doc.DocumentElement;
			MustUnderstand = true;
		}

		[XmlElement(Namespace = WsuNamespace)]
		public Timestamp Timestamp { get; set; }

		public UsernameToken UsernameToken { get; set; }

		[XmlAnyElement]
		public XmlElement Assertion { get; set; }

		/// <summary>Throws when a web method of the proxy type does not carry the SecurityHeader.</summary>
		public static void ValidateClass(Type proxyType)
		{
			// If the factory throws, GetOrAdd adds nothing, so a failing type is checked again,
			// and throws again, on every call.
			s_validated.GetOrAdd(proxyType, t =>
			{
				// Finds the first public web method (one with SoapDocumentMethod) that lacks a
				// SoapHeader attribute bound to the member name "SecurityHeader". The check
				// therefore passes only when every such method sends the header.
				var missing = t.GetMethods(BindingFlags.Public | BindingFlags.Instance)
					.Where(m => m.IsDefined(typeof(SoapDocumentMethodAttribute), true))
					.FirstOrDefault(m => !m.GetCustomAttributes(typeof(SoapHeaderAttribute), true)
						.Cast<SoapHeaderAttribute>().Any(h => h.MemberName == "SecurityHeader"));
				if (missing != null)
				{
					throw new InvalidOperationException(t.Name + "." + missing.Name + " does not send the security header");
				}
				return true;
			});
		}
	}

	[Serializable]
	public class UsernameToken
	{
		[XmlElement("Username")]
		public string UserName { get; set; }

		[XmlIgnore]
		public Secret PasswordSecret { get; set; }

		/// <summary>In a SecretSerializerXmlContext the password goes as base64 of the wrapped bytes, else as text.</summary>
		public string Password
		{
			get
			{
				if (PasswordSecret == null)
					return null;
				// The getter builds the text again on each read. Inside a serializer context it
				// writes base64 of the protected binary form; outside one it writes the plain
				// password.
				return SecretSerializerXmlContext.InContext
					? Convert.ToBase64String(SecretSerializerXmlContext.ToBinary(new SecretSerializerProtected(PasswordSecret), SecretProtection.ProtectedMemory))
					: SecretSerializerXmlContext.ToUnprotectedString(PasswordSecret);
			}
			// A null value clears the secret; any other text is wrapped in a new Secret.
			set { PasswordSecret = value == null ? null : Secret.FromString(value); }
		}
	}

	[Serializable]
	[XmlType(Namespace = SecurityHeader.WsuNamespace)]
	public class Timestamp
	{
		public Timestamp()
		{
		}

		public Timestamp(Timestamp other)
		{
			// A null source leaves both times at default(DateTime).
			if (other != null)
			{
				Created = other.Created;
				Expires = other.Expires;
			}
		}

		public DateTime Created { get; set; }

		public DateTime Expires { get; set; }
	}
}
