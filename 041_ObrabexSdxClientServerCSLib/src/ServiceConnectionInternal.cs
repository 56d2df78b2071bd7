using System;
using System.Collections.Generic;
using System.Web.Services.Protocols;

namespace Obrabex.Sdx.ClientServer.CSLib
{
	/// <summary>
	/// The proxies of one ServiceConnection, one cached instance per proxy type, pointed at the
	/// connection's server. The server is a host name ("host", "host/path") reached over https, or a
	/// full URL; anything from the first '|' on is not part of the address.
	/// </summary>
	internal sealed class ServiceConnectionInternal : IDisposable
	{
		private readonly string _server;
		private readonly int? _timeout;
		private readonly Dictionary<Type, SoapHttpClientProtocol> _proxies = new Dictionary<Type, SoapHttpClientProtocol>();
		private CSLibCustomProxy _webProxy;

		public ServiceConnectionInternal(string server, int? timeout)
		{
			_server = server ?? AuthServerProfile.Current.AuthenticationServer;
			_timeout = timeout;
		}

		public I GetObject<I>() where I : SoapHttpClientProtocol, new()
		{
			lock (_proxies)
			{
				SoapHttpClientProtocol cached;
				if (_proxies.TryGetValue(typeof(I), out cached))
				{
					return (I)cached;
				}

				var proxy = new I();
				proxy.Url = BuildUrl(_server, proxy.Url);
				if (_timeout.HasValue)
				{
					proxy.Timeout = _timeout.Value;
				}
				proxy.Proxy = _webProxy ?? (_webProxy = new CSLibCustomProxy(null, null));
				_proxies.Add(typeof(I), proxy);
				return proxy;
			}
		}

		/// <summary>
		/// A full URL with a path is used as it is; otherwise the path of the proxy's default URL is
		/// appended to the server (https when no scheme is given).
		/// </summary>
		internal static string BuildUrl(string server, string defaultUrl)
		{
			var address = server.Split('|')[0].Trim();
			var defaultPath = new Uri(defaultUrl).AbsolutePath;
			if (address.IndexOf("://", StringComparison.Ordinal) < 0)
			{
				return "https://" + address.TrimEnd('/') + defaultPath;
			}

			var uri = new Uri(address);
			return uri.AbsolutePath.Length > 1 ? uri.AbsoluteUri : uri.GetLeftPart(UriPartial.Authority) + defaultPath;
		}

		public void Dispose()
		{
			lock (_proxies)
			{
				foreach (var proxy in _proxies.Values)
				{
					proxy.Dispose();
				}
				_proxies.Clear();
			}
		}
	}
}
