using Obrabex.Common.Crypto;
using System;
using System.Web;
using Obrabex.Sdx.Server.Utilities;


namespace Obrabex.Sdx.Server.Utilities.S3
{
	/// <summary>
	/// Container for Amazon S3 connection details
	/// </summary>
	public class S3ConnectionDetails
	{
		/// <summary>
		/// Create empty (for serialization)
		/// </summary>
		public S3ConnectionDetails()
		{
		}

		/// <summary>
		/// Create with settings
		/// </summary>
		/// <param name="accessKey"></param>
		/// <param name="secretKey"></param>
		/// <param name="serverBase"></param>
		/// <param name="useSsl"></param>
		public S3ConnectionDetails(string accessKey, Secret secretKey, string serverBase, bool useSsl)
		{
			this.AccessKey = accessKey;
			// Holds its own copy of the secret, so disposing the caller's instance does not affect
			// it. A null secretKey throws here.
			this.SecretKey = secretKey.Copy();
			this.UseSsl = useSsl;
			this.ServerBase = serverBase;
		}

		/// <summary>
		/// Root of S3 API
		/// </summary>
		public string ServerBase;

		/// <summary>
		/// Access key
		/// </summary>
		public string AccessKey;

		/// <summary>
		/// Secret key
		/// </summary>
		public Secret SecretKey;

		/// <summary>
		/// Use HTTPS when connecting
		/// </summary>
		public bool UseSsl;

		/// <summary>
		/// True if buckets are addressed as subdomains of the server
		/// </summary>
		/// <remarks>Amazon server front-ends use different request styles, it seems</remarks>
		public bool UseBucketsAsSubdomains { get { return this.Uri.Host.EndsWith(".amazonaws.com", StringComparison.OrdinalIgnoreCase); } }

		/// <summary>
		/// Get the Uri to which requests should be sent for the target S3/S3-compatible server
		/// </summary>
		public Uri Uri
		{
			get
			{
				// With no ServerBase, the Amazon S3 endpoint is used. The query is removed because
				// ServerBase may carry a compatibility option such as "?c=1", which is not part of
				// the request URI.
				var uri = new Uri((this.UseSsl ? "https://" : "http://") + (this.ServerBase.IsNullOrEmpty() ? "s3.amazonaws.com" : this.ServerBase));
				var ub = new UriBuilder(uri) { Query = null };

				return ub.Uri;
			}
		}

		/// <summary>
		/// Get the detected S3 compatibility
		/// </summary>
		public S3Compatibility Compatibility
		{
			get
			{
				var uri = new Uri((this.UseSsl ? "https://" : "http://") + (this.ServerBase.IsNullOrEmpty() ? "s3.amazonaws.com" : this.ServerBase));
				if (uri.Query != null)
				{
					// Uri.Query is never null, so this block always runs; an empty query just
					// finds no option. "c" wins over "compatibility", and values are compared
					// case-sensitively.
					var query = HttpUtility.ParseQueryString(uri.Query.Trim('?'));
					var compat = query["c"] ?? query["compatibility"];
					if (compat == "0" || compat == "amazon" || compat == "amazons3")
					{
						// Amazon, force range header and chunked+signed header set
						return S3Compatibility.AmazonS3;
					}
					else if (compat == "1" || compat == "wasp" || compat == "v2")
					{
						// Not Amazon, because we already checked, don't perform range header or most newer header sets
						return S3Compatibility.AmazonCompatibleV2;
					}
					else if (compat == "2" || compat == "atmos")
					{
						// Atmos, which is not Amazon or v2 compatible and has many edge cases
						return S3Compatibility.Atmos;
					}
				}

				// With no recognised query option, the service is detected from the host name and
				// anything unknown is treated as V2-compatible.
				if (uri.Host.EndsWith(".amazonaws.com", StringComparison.OrdinalIgnoreCase))
				{
					// Amazon S3
					return S3Compatibility.AmazonS3;
				}
				else if (uri.Host.EndsWith(".skyscapecloud.com", StringComparison.OrdinalIgnoreCase))
				{
					return S3Compatibility.Atmos;
				}
				else
				{
					return S3Compatibility.AmazonCompatibleV2;
				}
			}
		}
	}
}
