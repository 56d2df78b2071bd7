using System.Collections.Generic;
using System.IO;
using System.Net;
using System;
using System.Net.Cache;

namespace Obrabex.Sdx.Server.Utilities.S3
{
	/// <summary>
	/// Container for an HTTP request
	/// </summary>
	public class S3HttpRequest
	{
		/// <summary>
		/// HTTP method
		/// </summary>
		public string HttpMethod;

		/// <summary>
		/// Remote URI
		/// </summary>
		public Uri Uri;

		/// <summary>
		/// Headers to set
		/// </summary>
		public KeyValuePair<string, string>[] Headers;

		/// <summary>
		/// Optional Content-Type header
		/// </summary>
		public string ContentType;

		/// <summary>
		/// POST or PUT data, or null to use "Content-Length: 0"
		/// </summary>
		public byte[] Data;

    /// <summary>
    /// Use a keep-alive connection
    /// </summary>
    public bool KeepAlive;

		/// <summary>
		/// Create the HTTP web request
		/// </summary>
		/// <param name="timeout"></param>
		/// <returns></returns>

		public HttpWebRequest ToHttpWebRequest(TimeSpan? timeout = null)
		{
			// WebRequest.Create gives an HttpWebRequest only for http/https URIs; for any other
			// scheme req is null and the next line throws.
			var req = (WebRequest.Create(this.Uri) as HttpWebRequest);

			req.SendChunked = false;
			req.Method = this.HttpMethod;
			req.KeepAlive = this.KeepAlive;
			req.AllowAutoRedirect = false;
			// With buffering off and SendChunked off, ContentLength has to be set before
			// GetRequestStream or the write fails.
			req.AllowWriteStreamBuffering = false;
			// 30 second timeouts
			req.ReadWriteTimeout = timeout == null ? 30000 : (int)timeout.Value.TotalMilliseconds;
			req.Timeout = timeout == null ? 30000 : (int)timeout.Value.TotalMilliseconds;
      req.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);

      if (this.ContentType != null)
			{
				req.ContentType = this.ContentType;
			}

			// Do not redirect
			req.AllowAutoRedirect = false;

			// Add headers
			foreach (var kvp in this.Headers.EmptyIfNull())
			{
				// The indexer overwrites an existing header with the same name; restricted headers
				// such as Host or Content-Length throw here.
				req.Headers[kvp.Key] = kvp.Value;
			}

			// Send data
			if (this.Data != null && this.Data.Length > 0)
			{
				req.ContentLength = this.Data.Length;
				// The body is written before returning, so the returned request only needs
				// GetResponse.
				using (var reqStream = req.GetRequestStream())
				{
					reqStream.Write(this.Data, 0, this.Data.Length);
				}
			}
			else
			{
				// Must be a 'HEAD', 'GET' or 'DELETE' request, so Content-Length = 0
				req.ContentLength = 0;
			}

			return req;
		}

		/// <summary>
		/// Execute the HTTP request
		/// </summary>
		/// <returns></returns>
		public MemoryStream Execute(TimeSpan? timeout = null)
		{
			// GetResponse throws WebException for non-2xx statuses and, with redirects off, for
			// 3xx as well. The whole body is copied into memory before the response is disposed.
			using (var resp = (HttpWebResponse)this.ToHttpWebRequest(timeout).GetResponse())
			{
				return resp.GetResponseStream().IfNotNull(x => x.ReadAllBytesAsMemoryStream());
			}
		}
	}
}
