using System;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Security.AntiXss;

namespace Obrabex.Sdx.Server.Utilities
{

	/// <summary>
	/// Collection of security options to apply at the site level
	/// </summary>
	public class SiteSecurityOptions
	{
		/// <summary>
		/// Create default options
		/// </summary>
		public SiteSecurityOptions()
		{
			// Reads the cookie name from the sessionState section so the HTTPS redirect can expire
			// a session cookie sent without Secure or HttpOnly.
			this._sessionCookieName = ((System.Web.Configuration.SessionStateSection)ConfigurationManager.GetSection("system.web/sessionState")).CookieName;
		}

		/// <summary>
		/// Defaults for the parameterless constructor: XSS and frame headers on, HTTPS redirect and
		/// session IP binding off.
		/// </summary>
		private bool _blockXss = true;
		private bool _forceSsl;
		private bool _sessionIpBound;

		/// <summary>
		/// If true, a view state user key should be used
		/// </summary>
		/// <remarks>Default is true</remarks>
		public bool UseViewStateKey { get { return this._useViewStateKey; } }
		private bool _useViewStateKey = true;


		/// <summary>
		/// If true, any session id is included in a view state user key along with the IP address
		/// </summary>
		/// <remarks>Default is false</remarks>
		public bool IncludeSessionIdIntoViewStateUserKey { get { return this._useViewStateKeySession; } }
		private bool _useViewStateKeySession;

		/// <summary>
		/// Regex pattern which is used to check the host
		/// </summary>
		/// <remarks>Default is null (no check)</remarks>
		private Regex _trustedHostPattern;

		private string _sessionCookieName;
		private string _originalIp;
		private string _referrerPolicy;

		/// <summary>
		/// Create from configuration section
		/// </summary>
		/// <param name="el"></param>
		public SiteSecurityOptions(SiteSecurityOptionsConfigurationElement el) : this()
		{
			// AllowUnsecureTraffic is inverted, so HTTPS redirect is on unless the configuration
			// allows plain HTTP.
			this._forceSsl = !el.AllowUnsecureTraffic;
			this._blockXss = el.AddAntiXssHeaders;
			this._referrerPolicy = el.ReferrerPolicy;
			this._sessionIpBound = el.SessionIpBound;
			this._useViewStateKey = el.UseViewStateUserKey;
			this._useViewStateKeySession = el.IncludeSessionIdIntoViewStateUserKey;
			// Name of a header holding the client address; it is only used when its value parses
			// as an IP address.
			this._originalIp = el.OriginalIpHeader;

			if (!string.IsNullOrEmpty(el.TrustedHostPattern))
			{
				// Compiled once per options object. Hosts are lowercased before matching, and
				// IgnoreCase also covers upper-case letters in the pattern.
				this._trustedHostPattern = new Regex(el.TrustedHostPattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
			}
		}


		public string GetUserHostAddress(HttpContext context)
		{
			if (context == null || context.Request == null)
			{
				return null;
			}
			return this.GetUserHostAddress(context.Request);
		}
		public string GetUserHostAddress(HttpRequest request)
		{
			if (request == null)
			{
				return null;
			}
			// Falls back to the socket address when no header is configured, the header is absent,
			// or its value is not a valid IP address.
			var ip = request.UserHostAddress;
			IPAddress test;
			if (this._originalIp != null && request.Headers[this._originalIp] != null && IPAddress.TryParse(request.Headers[this._originalIp], out test))
			{
				ip = request.Headers[this._originalIp];
			}
			return ip;
		}


		/// <summary>
		/// Does nothing without a session. When IP binding is on, a session first seen from another
		/// address or browser is cleared rather than abandoned, so the same session id stays in
		/// use.
		/// </summary>
		public void CheckSession(HttpContext context)
		{
			var session = context.Session;
			if (session == null)
			{
				return;
			}

			if (this._sessionIpBound && context.Request != null)
			{
				// The binding is "address/hash of user agent", so a different client address or a
				// different browser string both count as a mismatch.
				var bind = this.GetUserHostAddress(context) + "/" + getStableHashCode(context.Request.UserAgent);
				if (session["SessionBind"] == null)
				{
					session["SessionBind"] = bind;
				}
				else if (session["SessionBind"] as string != bind)
				{
					// Clears the data before storing the new binding, so the next request from
					// this client sees a match.
					session.Clear();
					session["SessionBind"] = bind;
				}
			}
		}

		[SuppressMessage("ReSharper", "NonReadonlyMemberInGetHashCode")]
		private static string getStableHashCode(string s)
		{
			uint num = 1431655765u;
			if (s != null)
			{
				foreach (var c in s)
				{
					// Arithmetic is unchecked, so uint overflow wraps instead of throwing.
					num += c;
					num += num << 10;
					num ^= num >> 6;
				}
			}
			return num.ToString("x");

		}

		/// <summary>
		/// Do not send X-Content-Type-Options: nonsniff to a URL matching *WebResource.axd
		/// </summary>
		public bool EnableSniffingWebResourceAxd
		{
			get; set;
		}

		/// <summary>
		/// Apply security options and return true if <see cref="HttpResponse.End"/> has been called (if redirecting)
		/// </summary>
		/// <param name="request"></param>
		/// <param name="response"></param>
		/// <returns></returns>
		public bool HandleRequest(HttpRequest request, HttpResponse response)
		{
			// Wraps the concrete objects so the same logic runs against
			// HttpRequestBase/HttpResponseBase.
			return HandleRequest(new HttpRequestWrapper(request), new HttpResponseWrapper(response));
		}

		/// <summary>
		/// Apply security options and return true if <see cref="HttpResponse.End"/> has been called (if redirecting)
		/// </summary>
		/// <param name="request"></param>
		/// <param name="response"></param>
		/// <returns></returns>
		public bool HandleRequest(HttpRequestBase request, HttpResponseBase response)
		{
			// Headers can no longer be added once sent, so nothing is applied and the request is
			// not treated as ended.
			if (response.HeadersWritten)
			{
				return false;
			}

			var shouldSetContentTypeOptions = true;
			if (this.EnableSniffingWebResourceAxd)
			{
				// Do not apply X-Content-Type-Options: nosniff for WebResource.axd requests
				// This workaround allows our software to sent malformed content-type responses, but instruct browsers to allow
				// the scripts/css to download/execute
				// We should correct this software behaviour (proper mime resources), but this is a workaround until
				// we get that corrected and clients are using those fixed versions
				var absolute = request.Url.GetComponents(UriComponents.Path, UriFormat.Unescaped);
				if (absolute != null && absolute.EndsWith("WebResource.axd", StringComparison.OrdinalIgnoreCase))
				{
					shouldSetContentTypeOptions = false;
				}
			}

			if (shouldSetContentTypeOptions)
			{
				// This header protects from hints that HTML/JavaScript resources can be presented as other types
				// (this tells the browser not to do this)
				response.AddHeader("X-Content-Type-Options", "nosniff");
			}

			if (!this._referrerPolicy.IsNullOrEmpty())
			{
				// https://w3c.github.io/webappsec-referrer-policy/
				// Referrer 
				response.AddHeader("Referrer-Policy", this._referrerPolicy);
			}

			if (this._trustedHostPattern != null)
			{
				var host = request.Url.Host.ToLowerInvariant();
				if (host != "localhost" && host != "127.0.0.1" && !this._trustedHostPattern.IsMatch(host))
				{
					// Returns true without calling End; the caller has to stop processing itself.
					response.Status = "403 Forbidden (Invalid host name)";
					response.Write("Invalid host name provided.");
					return true;
				}
			}

			if (this._blockXss)
			{
				// XSS block header
				response.AddHeader("X-XSS-Protection", "1; mode=block");
				// Frame busting
				if (!request.Url.GetComponents(UriComponents.Path, UriFormat.Unescaped).ToLower().Contains("frames/"))
				{
					response.AddHeader("X-Frame-Options", "SAMEORIGIN");
				}
			}

      if (this._forceSsl)
      {
        if (request.IsSecureConnection)
        {
          // One year in seconds (365 × 86400 = 31536000). It is only sent over HTTPS, because
          // browsers ignore it on plain HTTP.
          response.AddHeader("Strict-Transport-Security", "max-age=31536000");
        }
        else
        {
          var uri = new UriBuilder(request.Url)
          {
            Scheme = Uri.UriSchemeHttps,
            Port = 443,
          };
          response.Status = "301 Moved Permanently";
          response.AddHeader("Location", uri.Uri.AbsoluteUri);

          // The cookie came over plain HTTP or without HttpOnly, so an expired replacement is sent
          // with the redirect to make the browser discard it.
          if (this._sessionCookieName != null && request.Cookies.AllKeys.Contains(this._sessionCookieName, StringComparer.OrdinalIgnoreCase))
          {
            if (!request.Cookies[this._sessionCookieName].Secure || !request.Cookies[this._sessionCookieName].HttpOnly)
            {
              // Replace the session cookie if non-secure
              response.Cookies.Remove(this._sessionCookieName);
              response.Cookies.Add(new HttpCookie(this._sessionCookieName) { Expires = DateTime.UtcNow.AddYears(-1), HttpOnly = true, });
            }
          }
          return true;
        }
      }
      return false;
    }

  }
}
