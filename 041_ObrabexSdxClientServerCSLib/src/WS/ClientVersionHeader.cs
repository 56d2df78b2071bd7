/*
 * Builds a SOAP header whose ClientInfo is filled at construction from AuthServerProfile: cookie,
 * client type and version, merged capabilities and UI language.
 */
using System.Web.Services.Protocols;
using Obrabex.Sdx.ClientServer.CommonData;
using System.Xml.Serialization;

namespace Obrabex.Sdx.ClientServer.CSLib.WS
{
	/// <summary>
	/// SOAP header class which carries the client information, including
	/// the client version string.
	/// </summary>
	[System.Serializable]
	[XmlRoot("ClientInfo", Namespace = "http://sdx.obrabex.com/namespace/clientinfo/1")]
	public class ClientVersionHeader : SoapHeader
	{
		public ClientInfo Info;

		/// <summary>
		/// Not serialized into the SOAP header.
		/// </summary>
		[XmlIgnore]
		public object Context;

		public ClientVersionHeader()
		{
			ClientInfo i = ClientInfo.CreateCurrent();
			i.Cookie = AuthServerProfile.Cookie;
			i.ClientType = AuthServerProfile.ClientType.ToString();
			i.ClientVersion = AuthServerProfile.ClientVersion.ToString();
			i.Capabilities = "";
			foreach (string s in
				new string[] {
					ClientInfo.DefaultCapabilities,
					AuthServerProfile.ClientCapabilities
				})
			{
				if (s == null) continue;
				// Strips outer whitespace and pipes, so " |a|b| " becomes "a|b"; null or emptied
				// entries are skipped.
				string t = s.Trim().Trim('|').Trim();
				if (t.Length == 0) continue;
				// Joins non-empty parts with a single "|" and no leading separator.
				if (i.Capabilities.Length == 0)
					i.Capabilities = t;
				else
					i.Capabilities += "|" + t;
			}
			i.Language = AuthServerProfile.ClientUICulture.Name;
			Info = i;
		}
	}
}
