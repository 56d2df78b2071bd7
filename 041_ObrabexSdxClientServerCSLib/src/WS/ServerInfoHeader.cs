using System;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using Obrabex.Sdx.ClientServer.CSLib;

namespace Obrabex.Sdx.ClientServer.CSLib.WS
{
	/// <summary>
	/// SOAP Header class for containing server information
	/// </summary>
	[System.Serializable]
	[XmlRoot( "ServerInfo", Namespace = "http://sdx.obrabex.com/namespace/cp/1" )]
	public class ServerInfoHeader : SoapHeader
	{
		private DateTime? _serverTimeUtc;

		/// <summary>
		/// Server time in UTC
		/// </summary>
		public DateTime? ServerTimeUtc
		{
			get { return _serverTimeUtc; }
			// DateTime.MinValue is stored as null, so ServerTimeUtc has a value only when a real
			// server time was set.
			set { _serverTimeUtc = value.HasValue && value.Value == DateTime.MinValue ? null : value; }
		}
	}
}
