using Obrabex.Common.Crypto;
using System;
using System.Net;
using System.Net.Cache;
using System.Security.Principal;

namespace Obrabex.Sdx.ClientServer.CSLib.WS
{
	/// <summary>
	/// WebServiceProtocol extension providing NTLM auth etc.
	/// </summary>
	[System.Web.Services.WebServiceBinding]
	public class SoapHttpClientProtocolEx<T> : System.Web.Services.Protocols.SoapHttpClientProtocol, ISwitchHeaders
	{
		ClientVersionHeader _clientInfo = new ClientVersionHeader();
		ServerInfoHeader _serverInfo = new ServerInfoHeader();
		SecurityHeader _securityHeader;

		/// <summary>
		/// Timestamp property that is set after a successful call using S3WS-Security header. Careful - applications can
		/// wipe this value if they are not careful!
		/// </summary>
		public Timestamp LastReplyTimestamp { get; private set; }

		public ClientVersionHeader ClientVersionHeader
		{
			get { return _clientInfo; }
			set { _clientInfo = value; }
		}

		public ServerInfoHeader ServerInfoHeader
		{
			get { return _serverInfo; }
			set { _serverInfo = value; }
		}

		public SecurityHeader SecurityHeader
		{
			get { return _securityHeader; }
			set
			{
				// A header already marked as understood only updates LastReplyTimestamp and leaves
				// the stored header as it was. A null value throws here.
				if (value.DidUnderstand)
					LastReplyTimestamp = new Timestamp(value.Timestamp);
				else
				{
					_securityHeader = value;
					SecurityHeader.ValidateClass(GetType());
				}
			}
		}

		protected override WebRequest GetWebRequest(Uri uri)
		{
			HttpWebRequest result = null;
			result = (HttpWebRequest)base.GetWebRequest(uri);
			if (CryptoFactory.IsWindows)
			{
				// Identification lets the server learn the caller's identity without acting as the
				// caller.
				result.ImpersonationLevel = TokenImpersonationLevel.Identification;
				result.Credentials = CredentialCache.DefaultCredentials;
			}

			// some proxies simply don't understand it
			bool keepAlive = true;

			// mono chokes on keepAlive for proxy requests
			if (result.Proxy != null && CryptoFactory.IsMono)
			{
				// GetProxy returns the request URI itself when the proxy is bypassed, so only a
				// real proxy hop turns keep-alive off.
				Uri p = result.Proxy.GetProxy(result.RequestUri);
				if (p != result.RequestUri)
				{
					// disable keepalive if there is a proxy (and it's not a bypass)
					keepAlive = false;
				}
			}

			// When set, CSLib.KeepAlive overrides both the default and the Mono rule. bool.Parse
			// throws on anything but true or false.
			if (System.Configuration.ConfigurationManager.AppSettings["CSLib.KeepAlive"] != null)
				keepAlive = bool.Parse(System.Configuration.ConfigurationManager.AppSettings["CSLib.KeepAlive"]);

			result.KeepAlive = keepAlive;

			// we need to disable caching or we end up serving old web service responses
			// irrespective of what the end  host tells us
			var cp = new HttpRequestCachePolicy(HttpRequestCacheLevel.NoCacheNoStore);
			result.CachePolicy = cp;

			DebugInfo.Log("SoapHttpClientProtocolEx::GetWebRequest<{0}>({1})",
				typeof(T).Name, uri);
			DebugInfo.WriteIdentity();
			DebugInfo.WriteProxy(uri, result.Proxy);
			if (AuthServerProfile.Current.UserAgent != null)
				result.UserAgent = AuthServerProfile.Current.UserAgent;
			// The custom callback is used only when root thumbprints are configured; otherwise
			// default certificate validation applies.
			if (AuthServerProfile.RootThumbprints.Length > 0)
			{
				// custom trust, check root(s)
				result.ServerCertificateValidationCallback =
					AuthServerProfile.CertificateValidationCallback;
			}
			// attach the info header
			ClientVersionHeader.Context = result;
			return result;
		}
	}
}
