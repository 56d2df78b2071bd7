using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using Obrabex.Common.Crypto;

namespace Obrabex.Sdx.Server.Utilities.S3
{
	/// <summary>
	/// Container for an S3 request options
	/// </summary>
	public class S3Request
	{
		/// <summary>
		/// Create empty
		/// </summary>
		public S3Request()
		{
		}

		/// <summary>
		/// Pass options
		/// </summary>
		/// <param name="method"></param>
		/// <param name="bucket"></param>
		/// <param name="path"></param>
		/// <param name="query"></param>
		/// <param name="expiration"></param>
		public S3Request(string method, string bucket, string path = null, string query = null, TimeSpan? expiration = null)
		{
			this.Method = method;
			this.Bucket = bucket;
			this.Path = path;
			this.Query = query;
			// A null expiration keeps the 15-minute default that the field initializer also gives.
			this.Expiration = expiration ?? TimeSpan.FromMinutes(15);
		}

		/// <summary>
		/// Set the Content-Type
		/// </summary>
		/// <remarks>
		/// This isn't required for DELETE, GET, HEAD, Upload (POST), DeleteBatch (POST) or GetBatch (POST) requests.
		/// If adding form data, you can use "application/x-www-urlencoded"
		/// </remarks>
		public string ContentType;
		/// <summary>
		/// HTTP request method
		/// </summary>
		public string Method;
    /// <summary>
    /// Optional query (from the URL)
    /// </summary>
    public string Query;
    /// <summary>
    /// Optional target path
    /// </summary>
    public string Path;
		/// <summary>
		/// Target bucket
		/// </summary>
		public string Bucket;

		/// <summary>
		/// Hashes of the content to upload
		/// </summary>
		public byte[] ContentSha256, ContentMd5;

		/// <summary>
		/// Additional request headers
		/// </summary>
		public List<KeyValuePair<string, string>> Headers = new List<KeyValuePair<string, string>>();

		/// <summary>
		/// Expiration for signed requests
		/// </summary>
		/// <remarks>Default 15 minutes</remarks>
		public TimeSpan Expiration = TimeSpan.FromMinutes(15);

		/// <summary>
		/// Compute MD5 and SHA256 hashes and store as content fields
		/// </summary>
		/// <param name="contents"></param>
		public S3Request EnsureContentHashes(byte[] contents)
		{
			if (contents != null)
			{
				// MD5 is skipped for empty content, but SHA-256 is still computed for it. Hashes
				// that are already set are kept, so calling this again with different data does
				// not update them.
				if (this.ContentMd5 == null && contents.Length > 0)
				{
					using (HashAlgorithm md5 = CryptoFactory.CreateMD5())
					{
						this.ContentMd5 = md5.ComputeHash(contents);
					}
				}

				if (this.ContentSha256 == null)
				{
					using (HashAlgorithm sha256 = CryptoFactory.CreateSHA256())
					{
						this.ContentSha256 = sha256.ComputeHash(contents);
					}
				}
			}

			return this;
		}

		/// <summary>
		/// Display details of this request
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// For example "[GET] bucket/key?acl". A null path still leaves the trailing "/".
			return "[" + this.Method + "] " + this.Bucket + "/" + this.Path + (this.Query.IsNullOrEmpty() ? "" : "?") + this.Query;
		}
	}
}
