/*
 * Builds signed HTTP requests and presigned URLs for Amazon S3 and S3-compatible servers, signing
 * each one with either Signature Version 2 (HMAC-SHA1) or Version 4 (HMAC-SHA256). SignUrl and
 * CreateRequest first find the bucket's region with getAwsRegion, which may send a HEAD request
 * and caches the answer in a static dictionary shared by every instance. isV4 then uses that
 * region to pick a signing path. The V4 path builds a canonical request in
 * createCanonicalV4Request and signs it with a key derived per call. The V2 path signs with one
 * HMAC held for the builder's lifetime and locked on each use. With the RawHttp option nothing is
 * signed: the access key and secret are put into the URI's user info instead.
 */
namespace Obrabex.Sdx.Server.Utilities.S3
{
  using System;
  using System.Collections.Concurrent;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using System.Net;
  using System.Security.Cryptography;
  using System.Text;

  using Obrabex.Common.Crypto;

  /// <summary>
  /// Owns the secret key and the V2 HMAC keyed from it; Dispose clears the HMAC and disposes the
  /// secret, so neither signing path may be used afterwards.
  /// </summary>
  public class S3RequestBuilder : IDisposable
  {
    /// <summary>
    /// Unix epoch in UTC, used by toUnixTime to compute the V2 Expires value.
    /// </summary>
    private static readonly DateTime s_epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// Maps bucket names to regions found by getAwsRegion. Keys are compared case-sensitively, only
    /// non-null regions are stored, and this code never removes an entry.
    /// </summary>
    private static readonly ConcurrentDictionary<string, string> s_bucketToRegion =
      new ConcurrentDictionary<string, string>();

    // From AWS SDK constant.SUB_RESOURCES
    private static HashSet<string> s_v2subresource =
      new HashSet<string>
      {
        "acl", "lifecycle", "location", "logging", "notification", "partNumber", "policy", "requestPayment",
        "torrent", "uploadId", "uploads", "versionId", "versioning", "versions", "website"
      };

    private readonly string _keyId;

    /// <summary>
    /// Secret key taken from the connection details through Copy(); if none is given, an empty
    /// secret is used so both signing paths still have a key.
    /// </summary>
    private readonly Secret _secretKey;

    /// <summary>
    /// HMAC-SHA1 keyed once in the constructor and reused by signUrlV2 and createRequestV2, which
    /// lock on it around each use.
    /// </summary>
    private readonly HMAC _signAws2;

    private readonly Uri _server;

    /// <summary>
    /// Controls the URL layout only for V2: bucket in the host name, or bucket as the first path
    /// segment after the server's base path. V4 always puts the bucket in the host.
    /// </summary>
    private readonly bool _bucketAsSubdomain;

    private readonly S3Compatibility _compatibility;

    private readonly S3RequestBuilderOptions _options;

    /// <summary>
    /// Optional sink; when it is set, each signature choice, canonical request and string to sign
    /// is written to it.
    /// </summary>
    public TextWriter Log;

    /// <summary>
    /// Regions where isV4 chooses V4 regardless of the PreferV2Signature option or the content
    /// hash; matching ignores case.
    /// </summary>
    private HashSet<string> s_v4Regions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                                   {
                                     "us-east-2",
                                     "ca-central-1",
                                     "ap-south-1",
                                     "ap-northeast-2",
                                     "eu-central-1",
                                     "eu-west-2",
                                   };

    /// <summary>
    /// Reads everything from the connection details once; later changes to the server object do not
    /// affect this builder.
    /// </summary>
    public S3RequestBuilder(
      S3ConnectionDetails server,
      S3RequestBuilderOptions options = S3RequestBuilderOptions.None)
    {
      this._options = options;
      this._server = server.Uri;
      this._keyId = server.AccessKey;
      this._secretKey = server.SecretKey?.Copy();
      this._bucketAsSubdomain = server.UseBucketsAsSubdomains;
      this._compatibility = server.Compatibility;

      if (this._secretKey == null)
      {
        this._secretKey = Secret.FromString(string.Empty);
      }

      this._signAws2 = CryptoFactory.CreateHMACSHA1();
      // The secret is unprotected only inside this block, and the plaintext string is zeroized
      // once its UTF-8 bytes have become the HMAC key.
      using (var unprotectedSecretKey = this._secretKey.Copy().Unprotect())
      {
        var unprotectedString = unprotectedSecretKey.ToUnprotectedString();
        this._signAws2.Key = Encoding.UTF8.GetBytes(unprotectedString);
        Secret.Zeroize(unprotectedString);
      }
    }

    public S3Compatibility Compatibility
    {
      get
      {
        return this._compatibility;
      }
    }

    public S3RequestBuilderOptions Options
    {
      get
      {
        return this._options;
      }
    }

    public Uri Uri
    {
      get
      {
        return this._server;
      }
    }

    /// <summary>
    /// Region lookup may cost a network round trip the first time a bucket is seen. RawHttp is
    /// routed to the V4 path because only createCanonicalV4Request knows how to build the unsigned
    /// raw URL.
    /// </summary>
    public string SignUrl(S3Request req)
    {
      DateTime now = DateTime.UtcNow;
      string region = this.getAwsRegion(now, req);

      if (this.isV4(region, req, true) || this._options.Has(S3RequestBuilderOptions.RawHttp))
      {
        return this.signUrlV4(now, region, req);
      }
      else
      {
        return this.signUrlV2(now, region, req);
      }
    }

    /// <summary>
    /// A null body skips hash computation. The hashes are ensured before isV4 runs, because a
    /// non-null ContentSha256 can tip the choice to V4 and is then put into the signature.
    /// </summary>
    public S3HttpRequest CreateRequest(S3Request req, byte[] contentData)
    {
      if (contentData != null)
      {
        req.EnsureContentHashes(contentData);
      }

      DateTime now = DateTime.UtcNow;
      S3HttpRequest httpRequest;
      string region = this.getAwsRegion(now, req);
      if (this.isV4(region, req, false) || this._options.Has(S3RequestBuilderOptions.RawHttp))
      {
        httpRequest = this.createRequestV4(now, region, req);
      }
      else
      {
        httpRequest = this.createRequestV2(now, region, req);
      }

      // The body is attached after signing; nothing in the signature reads this field directly.
      httpRequest.Data = contentData;

      return httpRequest;
    }

    /// <summary>
    /// Uses a dummy PUT with a non-empty object path, because getAwsRegion returns null for a PUT
    /// without a path, which would always force V2. The probe may send a HEAD request and fill the
    /// region cache.
    /// </summary>
    public bool ShouldUseSha256(string bucket, bool signUrl)
    {
      var now = DateTime.UtcNow;
      var req = new S3Request("PUT", bucket, "test.switch");
      var region = this.getAwsRegion(now, req);
      return this.isV4(region, req, signUrl);
    }

    ~S3RequestBuilder()
    {
      this.Dispose(false);
    }

    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The HMAC is cleared only on an explicit Dispose; the secret is disposed on the finalizer
    /// path too.
    /// </summary>
    public virtual void Dispose(bool dispose)
    {
      if (dispose && this._signAws2 != null)
      {
        this._signAws2.Clear();
      }

      if (dispose && this._signAws2 != null)
      {
        this._signAws2.Clear();
      }

      if (this._secretKey != null)
      {
        this._secretKey.Dispose();
      }
    }

    /// <summary>
    /// Rules are checked in order, and the first match wins. Non-Amazon servers and unknown regions
    /// give V2; listed regions give V4; URLs with PreferV2Signature give V2; a known content
    /// SHA-256 gives V4. Otherwise requests default to V4 and URLs to V2. Example: Amazon S3,
    /// region eu-west-1, signUrl true, no options, no hash leads to V2.
    /// </summary>
    private bool isV4(string region, S3Request req, bool signUrl)
    {
      bool useSha256 = !signUrl;
      if (this._compatibility != S3Compatibility.AmazonS3)
      {
        useSha256 = false;
      }
      else if (string.IsNullOrEmpty(region))
      {
        useSha256 = false;
      }
      else if (this.s_v4Regions.Contains(region))
      {
        useSha256 = true;
      }
      else if (this._options.HasFlag(S3RequestBuilderOptions.PreferV2Signature) && signUrl)
      {
        useSha256 = false;
      }
      else if (req.ContentSha256 != null)
      {
        useSha256 = true;
      }

      this.Log?.WriteLine("Using Signature {0}, region={1}", useSha256 ? "V4" : "V2", region);

      return useSha256;
    }

    /// <summary>
    /// Returns null without any network call for non-Amazon servers, requests with no bucket, and
    /// PUT requests with no path (bucket creation, where the bucket may not exist yet to answer a
    /// probe).
    /// </summary>
    private string getAwsRegion(DateTime now, S3Request req)
    {
      if (this._compatibility != S3Compatibility.AmazonS3
          || req.Bucket.IsNullOrEmpty()
          || (req.Path.IsNullOrEmpty() && req.Method == "PUT"))
      {
        return null;
      }

      string region = null;
      if (s_bucketToRegion.TryGetValue(req.Bucket, out region))
      {
        return region;
      }

      var uri = new UriBuilder(this._server);
      // The probe always uses the bucket-as-subdomain host, whatever _bucketAsSubdomain says,
      // because the region header is read from the bucket's own endpoint.
      uri.Host = req.Bucket + "." + this._server.Host;
      var s3Request = new S3HttpRequest
                {
                  HttpMethod = "HEAD",
                  Uri = uri.Uri,
                  KeepAlive = this._options.Has(S3RequestBuilderOptions.KeepAlive),
                };
      var request = s3Request.ToHttpWebRequest();
      // At most two attempts: a 503 with no region header and KeepAlive off triggers one retry
      // with KeepAlive on, and the retry cannot repeat because KeepAlive is then true.
      while (true)
      {
        try
        {
          var response = request.GetResponse();
          region = response.Headers["x-amz-bucket-region"];
        }
        catch (WebException e) when (e.Response != null)
        {
          // Error responses such as 301 or 403 still carry the region header, so a failed HEAD can
          // still give the answer. WebExceptions without a response are not caught and propagate
          // to the caller.
          region = e.Response.Headers["x-amz-bucket-region"];
          if (region == null)
          {
            // Looks like Connection: close sometimes provokes 503 from some S3 implementations. A second attempt may
            // help
            var hwr = e.Response as HttpWebResponse;
            if (hwr != null && hwr.StatusCode == HttpStatusCode.ServiceUnavailable && !request.KeepAlive)
            {
              request.KeepAlive = true;
              continue;
            }

            throw;
          }
        }

        break;
      }

      if (region != null)
      {
        // TryAdd keeps the value of whichever thread stored first if two lookups for one bucket
        // race.
        s_bucketToRegion.TryAdd(req.Bucket, region);
      }

      return region;
    }

    /// <summary>
    /// Derives the V4 signing key by chaining HMAC-SHA256 over the date (yyyyMMdd of now), region,
    /// "s3" and "aws4_request", starting from "AWS4" plus the secret. The caller owns and disposes
    /// the returned HMAC.
    /// </summary>
    private HMAC createV4SigningKey(DateTime now, string region)
    {
      var key = CryptoFactory.CreateHMACSHA256();

      using (var unprotectedSecretKey = this._secretKey.Copy().Unprotect())
      {
        using (var hc = CryptoFactory.CreateHMACSHA256())
        {
          var secret = unprotectedSecretKey.ToUnprotectedString();
          hc.Key = Encoding.UTF8.GetBytes("AWS4" + secret);
          hc.Key = hc.ComputeHash(Encoding.UTF8.GetBytes(now.ToString("yyyyMMdd")));
          hc.Key = hc.ComputeHash(Encoding.UTF8.GetBytes(region));
          hc.Key = hc.ComputeHash(Encoding.UTF8.GetBytes("s3"));
          key.Key = hc.ComputeHash(Encoding.UTF8.GetBytes("aws4_request"));

          Secret.Zeroize(secret);
          return key;
        }
      }
    }

    /// <summary>
    /// In RawHttp mode no Authorization header is added; the returned request carries the
    /// credentials in its URI.
    /// </summary>
    private S3HttpRequest createRequestV4(DateTime now, string region, S3Request req)
    {
      var c = this.createCanonicalV4Request(now, region, req, false);

      if (!this._options.Has(S3RequestBuilderOptions.RawHttp))
      {
        var hashAlg = SHA256.Create();
        var req_sha256 = toHexLowercase(hashAlg.ComputeHash(Encoding.UTF8.GetBytes(c.Request)));

        // The string to sign has four lines: algorithm, timestamp, credential scope, and the hex
        // SHA-256 of the canonical request. The timestamp and scope must use the same now as the
        // canonical request, or the server's recomputation will not match.
        var s2s =
          string.Join(
            "\n",
            "AWS4-HMAC-SHA256",
            now.ToString("yyyyMMddTHHmmssZ"),
            c.Credential,
            req_sha256);

        if (this.Log != null)
        {
          this.Log.WriteLine("--- Begin String To Sign --");
          this.Log.WriteLine(s2s.ToString());
          this.Log.WriteLine("--- END String To Sign --");
        }

        using (var hmac = this.createV4SigningKey(now, region))
        {
          var hash = hmac.ComputeHash(Encoding.UTF8.GetBytes(s2s));
          c.HeadersToAdd.Add(
            new KeyValuePair<string, string>(
              "Authorization",
              "AWS4-HMAC-SHA256 Credential=" + this._keyId + "/" + c.Credential + ", SignedHeaders=" +
              c.SignedHeaders + ", Signature=" + toHexLowercase(hash)));

          if (req.ContentSha256 != null)
          {
            c.HeadersToAdd.Add(
              new KeyValuePair<string, string>(
                "x-amz-content-sha256",
                toHexLowercase(req.ContentSha256)));
          }
        }
      }

      // ContentType is passed separately because the canonical builder signs Content-Type and Host
      // but leaves both out of HeadersToAdd for the HTTP layer to set.
      return new S3HttpRequest
             {
               Headers = c.HeadersToAdd.ToArray(),
               HttpMethod = req.Method,
               Uri = c.Uri,
               ContentType = req.ContentType,
               KeepAlive = this._options.Has(S3RequestBuilderOptions.KeepAlive),
             };
    }

    /// <summary>
    /// Produces the URI, canonical request, credential scope, signed header list and extra headers
    /// for V4. urlMode moves the auth parameters from headers into the query and signs the payload
    /// as UNSIGNED-PAYLOAD.
    /// </summary>
    private CanonicalRequestV4 createCanonicalV4Request(
      DateTime now,
      string region,
      S3Request req,
      bool urlMode)
    {
      var uri = new UriBuilder(this._server);

      uri.Host = getDedicatedEndpoint(region, this._server.Host, req.Bucket);

      string escapedPath = this._server.GetComponents(UriComponents.Path, UriFormat.Unescaped).EmptyIfNull();
      // The server's base path is joined to the object path, and a separator is inserted only when
      // neither side supplies one; for example, base "base" plus "dir/a.txt" becomes
      // "base/dir/a.txt".
      if (!escapedPath.EndsWith("/") && !req.Path.IsNullOrEmpty() && !req.Path.StartsWith("/"))
      {
        escapedPath += "/";
      }

      uri.Path = escapedPath + req.Path;
      uri.Query = req.Query;

      var r = new CanonicalRequestV4
              {
                Credential = now.ToString("yyyyMMdd") + "/" + region + "/s3/aws4_request",
              };

      // RawHttp returns early with only the URI and an optional Content-Md5 header; Request and
      // SignedHeaders stay null because nothing is signed.
      if (this._options.Has(S3RequestBuilderOptions.RawHttp))
      {
        if (!this._keyId.IsNullOrEmpty())
        {
          uri.UserName = this._keyId;
          if (this._secretKey != null)
          {
            using (var unprotectedSecretKey = this._secretKey.Copy().Unprotect())
            {
              uri.Password = unprotectedSecretKey.ToUnprotectedString();
            }
          }
        }

        if (req.ContentMd5 != null)
        {
          r.HeadersToAdd.Add(
            new KeyValuePair<string, string>(
              "Content-Md5",
              Convert.ToBase64String(req.ContentMd5)));
        }

        r.Uri = uri.Uri;
        return r;
      }

      var headers = new Dictionary<string, string>();
      headers.Add("Host", uri.Host);
      if (req.ContentMd5 != null)
      {
        headers.Add("Content-Md5", Convert.ToBase64String(req.ContentMd5));
      }

      if (req.ContentType != null)
      {
        headers.Add("Content-Type", req.ContentType);
      }

      // A caller header whose name matches exactly replaces the built-in Host, Content-Md5 or
      // Content-Type value; dictionary keys here are case-sensitive.
      if (req.Headers != null)
      {
        foreach (var kv in req.Headers)
        {
          headers[kv.Key] = kv.Value;
        }
      }

      var query = new StringBuilder((uri.Query ?? string.Empty).TrimStart('?'));
      // For presigned URLs the auth data goes into the query. X-Amz-SignedHeaders can only be
      // appended after the header loop below, and X-Amz-Signature is added later by signUrlV4,
      // outside the signed query.
      if (urlMode)
      {
        if (query.Length > 0)
        {
          query.Append("&");
        }

        query.Append("X-Amz-Algorithm=AWS4-HMAC-SHA256&");

        var cred = now.ToString("yyyyMMdd") + "/" + region + "/s3/aws4_request";
        query.Append("X-Amz-Credential=" + this._keyId + "/" + cred + "&");
        query.Append("X-Amz-Date=" + now.ToString("yyyyMMddTHHmmssZ") + "&");
        // Expiration is truncated to whole seconds; 90.7 seconds becomes X-Amz-Expires=90.
        query.Append("X-Amz-Expires=" + ((int)req.Expiration.TotalSeconds).ToString());
      }
      else
      {
        headers.Add("X-Amz-Date", now.ToString("yyyyMMddTHHmmssZ"));

        if (req.ContentSha256 != null)
        {
          headers.Add("X-Amz-Content-SHA256", toHexLowercase(req.ContentSha256));
        }
      }

      var headersBuilder = new StringBuilder();
      var signedHeaders = new StringBuilder();
      // Headers are sorted by lowercase name. Each one becomes a canonical line "name:value", with
      // the value trimmed and runs of two spaces halved. Every header here is signed, including
      // Host and Content-Type.
      foreach (var kvp in headers.OrderBy(x => x.Key.ToLowerInvariant()))
      {
        if (kvp.Key != "Host" && kvp.Key != "Content-Type")
        {
          r.HeadersToAdd.Add(new KeyValuePair<string, string>(kvp.Key, kvp.Value));
        }

        headersBuilder.Append(kvp.Key.ToLowerInvariant());
        headersBuilder.Append(":");
        headersBuilder.Append(kvp.Value.SafeTrim()?.Replace("  ", " "));
        headersBuilder.Append("\n");

        if (signedHeaders.Length > 0)
        {
          signedHeaders.Append(";");
        }

        signedHeaders.Append(kvp.Key.ToLowerInvariant());
      }

      if (urlMode)
      {
        query.Append("&X-Amz-SignedHeaders=" + signedHeaders.ToString());
      }

      uri.Query = query.ToString();

      var request = new StringBuilder();
      request.Append(req.Method.ToUpperInvariant());
      request.Append("\n");
      // The canonical path is the URI-escaped path with exactly one leading slash, so an empty
      // path becomes "/".
      request.Append("/" + uri.Uri.GetComponents(UriComponents.Path, UriFormat.UriEscaped).EmptyIfNull().TrimStart('/'));
      request.Append("\n");

      bool first = true;
      // The query is decoded and then re-encoded with encodeQuery so it matches the server's
      // canonical form, sorted by key. For example, "b=2&a=x+y" becomes "a=x%20y&b=2".
      foreach (var kvp in parseQueryString(query.ToString()))
      {
        if (!first)
        {
          request.Append("&");
        }
        else
        {
          first = false;
        }

        // A parameter without "=" (such as "acl") is returned with an empty key and the name as
        // its value, and is written as "acl=".
        if (string.IsNullOrEmpty(kvp.Key))
        {
          request.Append(encodeQuery(kvp.Value));
          request.Append("=");
        }
        else
        {
          request.Append(encodeQuery(kvp.Key));
          request.Append("=");
          request.Append(encodeQuery(kvp.Value));
        }
      }

      // The header block already ends in a newline; this extra newline adds the blank line that
      // separates it from the signed header list.
      request.Append("\n");
      request.Append(headersBuilder.ToString());
      request.Append("\n");

      request.Append(signedHeaders.ToString());
      request.Append("\n");
      // Payload signing: URLs and requests without a known SHA-256 use the literal
      // UNSIGNED-PAYLOAD, and all others use the lowercase hex hash.
      if (req.ContentSha256 == null | urlMode)
      {
        request.Append("UNSIGNED-PAYLOAD");
      }
      else
      {
        request.Append(toHexLowercase(req.ContentSha256));
      }

      r.Request = request.ToString();
      r.SignedHeaders = signedHeaders.ToString();
      r.Uri = uri.Uri;

      this.Log?.WriteLine("--- Begin Canonical req --");
      this.Log?.WriteLine(r.Request.ToString());
      this.Log?.WriteLine("--- End Canonical req --");
      return r;
    }

    /// <summary>
    /// Result of createCanonicalV4Request. HeadersToAdd holds the headers to send, excluding Host
    /// and Content-Type.
    /// </summary>
    private class CanonicalRequestV4
    {
      public Uri Uri;

      public string Credential;

      public string Request;

      public string SignedHeaders;

      public List<KeyValuePair<string, string>> HeadersToAdd =
        new List<KeyValuePair<string, string>>();
    }

    /// <summary>
    /// Splits on "&amp;", drops empty pieces, and splits each piece at its first "=". Values have
    /// "+" turned into a space before unescaping; keys do not. The sort is stable and ordinal, so
    /// "b=2&amp;acl&amp;a=1" gives ("", acl), (a, 1), (b, 2).
    /// </summary>
    private static KeyValuePair<string, string>[] parseQueryString(string query)
    {
      return (query ?? string.Empty)
        .TrimStart('?')
        .Split('&')
        .Where(kv => !kv.IsNullOrEmpty())
        .Select(kv => new { p = kv.Split(new[] { '=' }, 2) })
        .Select(
          c => new KeyValuePair<string, string>(
            c.p.Length == 1 ? string.Empty : Uri.UnescapeDataString(c.p[0]),
            Uri.UnescapeDataString(c.p.Last().Replace("+", "%20"))))
        .OrderBy(k => k.Key, StringComparer.Ordinal).ToArray();
    }

    /// <summary>
    /// Lowercase hex as V4 requires; a null array gives an empty string.
    /// </summary>
    private static string toHexLowercase(byte[] data)
    {
      var sb = new StringBuilder();
      foreach (byte d in (data ?? new byte[0]))
      {
        sb.Append("0123456789abcdef"[d >> 4]);
        sb.Append("0123456789abcdef"[d & 0xF]);
      }

      return sb.ToString();
    }

    /// <summary>
    /// Percent-encodes each UTF-8 byte except A–Z, a–z, 0–9, "-", "_", "." and "~", using uppercase
    /// hex; for example, "a b/é" becomes "a%20b%2F%C3%A9". A null input gives an empty string.
    /// </summary>
    private static string encodeQuery(string v)
    {
      if (v == null)
      {
        return "";
      }

      var result = new StringBuilder();

      foreach (byte b in Encoding.UTF8.GetBytes(v))
      {
        // According to AWS docs, these do not need to be encoded.
        if ((b >= 'A' && b <= 'Z') || (b >= 'a' && b <= 'z') || (b >= '0' && b <= '9')
            || b == '-' || b == '_' || b == '.' || b == '~')
        {
          result.Append((char)b);
        }
        else
        {
          result.Append('%');
          result.Append("0123456789ABCDEF"[b >> 4]);
          result.Append("0123456789ABCDEF"[b & 0xF]);
        }
      }

      return result.ToString();
    }

    /// <summary>
    /// The canonical query already holds the X-Amz parameters, so the signature can always be
    /// appended with "&amp;".
    /// </summary>
    private string signUrlV4(DateTime now, string region, S3Request req)
    {
      var c = this.createCanonicalV4Request(now, region, req, true);

      if (this._options.Has(S3RequestBuilderOptions.RawHttp))
      {
        return c.Uri.AbsoluteUri;
      }

      var hashAlg = SHA256.Create();
      var req_sha256 = toHexLowercase(hashAlg.ComputeHash(Encoding.UTF8.GetBytes(c.Request)));

      var s2s =
        string.Join(
          "\n",
          "AWS4-HMAC-SHA256",
          now.ToString("yyyyMMddTHHmmssZ"),
          c.Credential,
          req_sha256);

      if (this.Log != null)
      {
        this.Log.WriteLine("--- Beging String To Sign --");
        this.Log.WriteLine(s2s.ToString());
        this.Log.WriteLine("--- End String To Sign --");
      }

      string signature;
      using (var hmac = this.createV4SigningKey(now, region))
      {
        signature = toHexLowercase(hmac.ComputeHash(Encoding.UTF8.GetBytes(s2s.ToString())));
      }

      return c.Uri.AbsoluteUri + "&X-Amz-Signature=" + signature;
    }

    /// <summary>
    /// Presigned V2 URL. The string to sign holds the method, base64 MD5, content type, expiry in
    /// Unix seconds, and the resource "/[base path/]bucket/path[?query]". The full query is signed
    /// here, not only sub-resources.
    /// </summary>
    private string signUrlV2(
      DateTime now,
      string region,
      S3Request request)
    {
      var md = request.ContentMd5 == null ? null : Convert.ToBase64String(request.ContentMd5);
      // The expiry is absolute; an Expiration of 15 minutes adds 900 seconds to the current Unix
      // time.
      var expTime = toUnixTime(now + request.Expiration).ToString();

      var s = new StringBuilder(this._server.Scheme);
      s.Append("://");

      string extraPath = string.Empty;
      if (this._bucketAsSubdomain)
      {
        s.Append(getDedicatedEndpoint(region, this._server.Host, request.Bucket));
      }
      else
      {
        s.Append(
          this._server.GetComponents(UriComponents.Host | UriComponents.Path | UriComponents.StrongPort, UriFormat.UriEscaped));

        if (s[s.Length - 1] != '/')
        {
          s.Append('/');
        }

        s.Append(Uri.EscapeUriString(request.Bucket ?? string.Empty));

        // In path-style mode the server's base path is part of the signed resource. In subdomain
        // mode extraPath stays empty, but the bucket is still signed below.
        extraPath = this._server.GetComponents(UriComponents.Path, UriFormat.UriEscaped);
        if (!string.IsNullOrEmpty(extraPath) && !extraPath.EndsWith("/"))
        {
          extraPath = extraPath + "/";
        }
      }

      if (s[s.Length - 1] != '/')
      {
        s.Append('/');
      }

      var s2s = new StringBuilder()
        .Append(request.Method).Append('\n') // request.HttpMethod
        .Append(md).Append('\n') // contenetHash
        .Append(request.ContentType).Append('\n') // content type
        .Append(expTime).Append('\n');
      s2s.Append('/');

      if (!string.IsNullOrEmpty(extraPath))
      {
        s2s.Append(extraPath.TrimStart('/'));
      }

      if (!string.IsNullOrEmpty(request.Bucket))
      {
        if (s2s[s2s.Length - 1] != '/')
        {
          s2s.Append("/");
        }

        s2s.Append(request.Bucket);
      }

      if (s2s[s2s.Length - 1] != '/')
      {
        s2s.Append("/");
      }

      var escapedPath = Uri.EscapeUriString(request.Path ?? string.Empty);

      if (!string.IsNullOrEmpty(escapedPath) || !string.IsNullOrEmpty(request.Query))
      {
        s2s.Append(escapedPath);

        if (!string.IsNullOrEmpty(request.Query))
        {
          s2s.Append("?" + request.Query);
        }
      }

      s.Append(escapedPath);
      s.Append("?");

      if (!string.IsNullOrEmpty(request.Query))
      {
        s.Append(request.Query).Append("&");
      }

      s.Append("AWSAccessKeyId=").Append(Uri.EscapeDataString(this._keyId));

      if (!string.IsNullOrEmpty(expTime))
      {
        s.Append("&Expires=").Append(expTime);
      }

      if (this.Log != null)
      {
        this.Log.WriteLine("-- Begin String2Sign V2 --");
        this.Log.WriteLine(s2s);
        this.Log.WriteLine("-- End String2Sign V2 --");
      }

      if (this._signAws2 != null)
      {
        // The shared HMAC is locked because signUrlV2 and createRequestV2 can run on several
        // threads with the same builder.
        lock (this._signAws2)
        {
          // Hmac implementations are not thread-safe
          var sig = Convert.ToBase64String(this._signAws2.ComputeHash(Encoding.UTF8.GetBytes(s2s.ToString())), Base64FormattingOptions.None).Trim();
          s.Append("&Signature=").Append(Uri.EscapeDataString(sig));
        }
      }

      return s.ToString();
    }

    /// <summary>
    /// Builds an Amazon S3 regional host only when the host ends in amazonaws.com and the region is
    /// set and is not us-east-1. For example, (eu-west-1, s3.amazonaws.com, b) gives
    /// "b.s3-eu-west-1.amazonaws.com"; otherwise the result is "b." plus the original host.
    /// </summary>
    private static string getDedicatedEndpoint(string region, string host, string bucket)
    {
      if (!string.IsNullOrEmpty(bucket))
      {
        bucket += ".";
      }

      if (!host.EndsWith("amazonaws.com")
          || string.IsNullOrEmpty(region)
          || region.EqualsOrdinalNoCase("us-east-1"))
      {
        return bucket + host;
      }

      return bucket + "s3-" + region + ".amazonaws.com";
    }

    /// <summary>
    /// Builds the V2 request URL. It also returns, for path-style mode, the server's escaped base
    /// path with a trailing slash, which createRequestV2 puts in front of the signed resource.
    /// </summary>
    private void getUri(
      string region,
      string bucket,
      string escapedPath,
      string query,
      out string uri,
      out string extraEscapedPathToSign)
    {
      var s = new StringBuilder(this._server.Scheme);
      s.Append("://");

      extraEscapedPathToSign = string.Empty;
      if (this._bucketAsSubdomain)
      {
        s.Append(getDedicatedEndpoint(region, this._server.Host, bucket));
      }
      else
      {
        s.Append(
          this._server.GetComponents(UriComponents.Host | UriComponents.Path | UriComponents.StrongPort, UriFormat.UriEscaped));

        if (s[s.Length - 1] != '/')
        {
          s.Append('/');
        }

        s.Append(Uri.EscapeUriString(bucket ?? string.Empty));

        extraEscapedPathToSign = this._server.GetComponents(UriComponents.Path, UriFormat.UriEscaped);
        if (!string.IsNullOrEmpty(extraEscapedPathToSign) && !extraEscapedPathToSign.EndsWith("/"))
        {
          extraEscapedPathToSign = extraEscapedPathToSign + "/";
        }
      }

      if (s[s.Length - 1] != '/')
      {
        s.Append('/');
      }

      s.Append(escapedPath);

      if (!string.IsNullOrEmpty(query))
      {
        s.Append("?");
        s.Append(query);
      }

      uri = s.ToString();
    }

    private S3HttpRequest createRequestV2(DateTime now, string region, S3Request req)
    {
      string escapedPath = string.Empty;

      if (!string.IsNullOrEmpty(req.Path))
      {
        escapedPath = Uri.EscapeUriString(req.Path);
      }

      string uri, extraEscapedPathToSign;
      this.getUri(region, req.Bucket, escapedPath, req.Query, out uri, out extraEscapedPathToSign);

      List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();

      var headerValues = new Dictionary<string, string>();
      // The date goes in x-amz-date in RFC 1123 form, so the string to sign leaves its Date line
      // empty and signs this header instead.
      headerValues.Add("x-amz-date", now.ToString("r"));

      if (req.Headers != null)
      {
        foreach (var kv in req.Headers)
        {
          headerValues[kv.Key] = kv.Value;
        }
      }

      var headerBuilder = new StringBuilder();
      var headerKeys = new string[headerValues.Count];
      headerValues.Keys.CopyTo(headerKeys, 0);
      // All headers are sent, in case-insensitive order, but only x-amz-* ones enter the string to
      // sign, with lowercased names.
      Array.Sort(headerKeys, StringComparer.OrdinalIgnoreCase);
      foreach (var key in headerKeys)
      {
        headers.Add(new KeyValuePair<string, string>(key, headerValues[key]));
        if (key.StartsWith("x-amz-", StringComparison.OrdinalIgnoreCase))
        {
          headerBuilder.Append(key.ToLowerInvariant());
          headerBuilder.Append(":");
          headerBuilder.Append(headerValues[key]);
          headerBuilder.Append("\n");
        }
      }

      var md = req.ContentMd5 == null ? null : Convert.ToBase64String(req.ContentMd5).Trim();

      var path = req.Bucket.IsNullOrEmpty()
                   ? (extraEscapedPathToSign + escapedPath)
                   : extraEscapedPathToSign + req.Bucket + "/" + escapedPath;

      // Layout: method, MD5, content type, empty date line, the amz header lines (which always end
      // in a newline, since x-amz-date is always present), then "/" and the resource.
      string s2s = string.Format("{0}\n{1}\n{2}\n\n{3}/{4}",
        req.Method, // request.HttpMethod
        md, // contenetHash
        req.ContentType, // content type
        headerBuilder.ToString(),
        path);

      if (!req.Query.IsNullOrEmpty())
      {
        // Only sub-resource parameters are signed. For example, "uploadId=abc&max-keys=5" adds
        // "?uploadId=abc", and a bare "acl" adds "?acl".
        var qhString = parseQueryString(req.Query.ToString())
                        .Where(x => s_v2subresource.Contains(x.Key) || (x.Key == "" && s_v2subresource.Contains(x.Value)))
                        .Select(x => encodeQuery(x.Key) + (x.Key.IsNullOrEmpty() ? "" : "=") + encodeQuery(x.Value))
                        .Join("&");
        if (qhString.Length > 0)
        {
          s2s += "?" + qhString;
        }
      }

      if (this.Log != null)
      {
        this.Log.WriteLine("-- Begin String2Sign V2 --");
        this.Log.WriteLine(s2s);
        this.Log.WriteLine("-- End String2Sign V2 --");
      }

      lock (this._signAws2)
      {
        // Hmac implementations are not thread-safe
        var sig = Convert.ToBase64String(this._signAws2.ComputeHash(Encoding.UTF8.GetBytes(s2s)), Base64FormattingOptions.None).Trim();
        headers.Add(new KeyValuePair<string, string>("Authorization", "AWS " + this._keyId + ":" + sig));
      }

      if (md != null)
      {
        headers.Add(new KeyValuePair<string, string>("Content-MD5", md));
      }

      return new S3HttpRequest
             {
               Headers = headers.ToArray(),
               HttpMethod = req.Method,
               Uri = new Uri(uri),
               ContentType = req.ContentType,
               KeepAlive = this._options.Has(S3RequestBuilderOptions.KeepAlive),
             };
    }

    /// <summary>
    /// Converts to UTC first; fractional seconds are truncated toward zero.
    /// </summary>
    private static long toUnixTime(DateTime date)
    {
      return (long)((date.ToUniversalTime() - s_epoch).TotalSeconds);
    }
  }
}
