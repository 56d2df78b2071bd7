using System;
using System.Linq;

namespace Obrabex.Sdx.ClientServer.CommonData
{
    /// <summary>
    /// Configuration details for how to do Single-Sign-On with a client.
    /// </summary>
    public class ClientSsoConfiguration
    {
        /// <summary>
        /// The SSO mode {Auto, WsFed, Saml2, Adfs}.
        /// </summary>
        public ClientSsoMode Mode;

        /// <summary>
        /// The Ws-Fed endpoint to ask for a token (Saml or Saml2).
        /// </summary>
        public Uri LoginUri;

        /// <summary>
        /// The URI to be used as a replay destination in the STS.  This is typically the server mashery endpoint.
        /// It may be different than the launch URI, as it must match something in the STS's list of relying parties.
        /// </summary>
        public Uri AcsUri;

        /// <summary>
        /// Whether to use HTTP POST when sending the request, as opposed to the default of HTTP GET.
        /// Ignored for Saml2.
        /// </summary>
        public bool UsePost;

        /// <summary>
        /// Whether to send the username to use when contacting the STS.  You can use this to skip the login page on the
        /// STS if you already know the username.
        /// </summary>
        public bool PassUsername;

        /// <summary>
        /// Whether to send the domain to use when contacting the STS.  You can use this to skip the login page on the
        /// STS if you already know the domain.
        /// </summary>
        public bool PassDomainHint;

        /// <summary>
        /// Whether or not to request a refresh token.  WS-Fed only.
        /// </summary>
        public bool RefreshTokenAvailable;

        /// <summary>
        /// The name of the user that is being authenticated.  This will be displayed on the test/login confirmation page if provided.
        /// </summary>
        public string DisplayName;

        /// <summary>
        /// Data be sent to the STS and redirected back (not defined in the Saml2 spec but supported by ADFS.
        /// use this to remember crucial details about the login endpoint from one request to the next.
        /// </summary>
        public string RelayState;

        /// <summary>
        /// Optional value to report back in the token for easier tracking of which config was used.
        /// </summary>
        public string SsoId;

        /// <summary>
        /// Add saml-protocol-binding as parameter if SP metadata contains Response Location
        /// </summary>
        public bool SendSamlProtocolBinding;

        /// <summary>
        /// Saves the values in the class to a URI that can be passed to the client program.
        /// </summary>
        /// <returns></returns>
        public Uri ToUri()
        {
            if (Mode == ClientSsoMode.Auto)
            {
                // Auto mode ignores every other setting and serializes to a fixed URI.
                return new Uri("auto:///");
            }

            if (Mode == ClientSsoMode.Disabled || LoginUri == null)
            {
                return null;
            }

            var builder = new UriBuilder(LoginUri);

            // Adfs keeps the login URI's path and query and changes only the scheme; no sso-
            // parameters are added.
            if (Mode == ClientSsoMode.Adfs)
            {
                builder.Scheme = "adfs";
                return builder.Uri;
            }

            // No longer an absolute URI, so we can remove https.
            builder.Scheme = (Mode == ClientSsoMode.WsFed ? "wsfed" :
                              Mode == ClientSsoMode.OpenId ? "openid" :
                              "saml2");

            // UriBuilder.Query includes the leading '?', so the appended "&" pieces are tidied by
            // the TrimStart below.
            string query = builder.Query;

            if (AcsUri != null)
            {
                // Values that may hold URI characters are escaped so their '&' and '=' cannot
                // split the query; flags are written as "=1" only when true.
                query = query + "&sso-acs=" + Uri.EscapeDataString(AcsUri.AbsoluteUri);
            }
            if (UsePost)
            {
                query += "&sso-post=1";
            }
            if (PassUsername)
            {
                query += "&sso-defname=1";
            }
            if (PassDomainHint)
            {
                query += "&sso-defdomain=1";
            }
            if (SendSamlProtocolBinding)
            {
                query += "&sso-saml-pb=1";
            }
            if (RefreshTokenAvailable)
            {
                query += "&sso-refresh=1";
            }
            if (!string.IsNullOrWhiteSpace(DisplayName))
            {
                query = query + "&sso-display=" + Uri.EscapeDataString(DisplayName);
            }

            if (!string.IsNullOrEmpty(RelayState))
            {
                query = query + "&sso-rs=" + Uri.EscapeDataString(RelayState);
            }

            if (!string.IsNullOrEmpty(SsoId))
            {
                query = query + "&sso-id=" + Uri.EscapeDataString(SsoId);
            }

            // Strips the leading '?' and, when the original query was empty, the first '&' as
            // well.
            builder.Query = query.TrimStart(new[] { '?', '&' });

            return builder.Uri;
        }

        /// <summary>
        /// This is the inverse of ToUri.  If this Uri was created with ToUri or by a server, it will have the same properties as the input config.
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public static ClientSsoConfiguration Parse(string p)
        {
            if (string.IsNullOrEmpty(p))
            {
                return null;
            }

            Uri replyUri;

            if (!Uri.TryCreate(p, UriKind.Absolute, out replyUri))
            {
                // The Uri class wants a scheme, so let's make sure we have one.
                replyUri = new UriBuilder("adfs", p, 443, "adfs/ls").Uri;
            }

            var config = new ClientSsoConfiguration();

            var builder = new UriBuilder(replyUri);

            switch (replyUri.Scheme.ToLowerInvariant())
            {
                case "adfs":
                    config.Mode = ClientSsoMode.Adfs;
                    break;

                case "openid":
                    config.Mode = ClientSsoMode.OpenId;
                    break;

                case "auto":
                    config.Mode = ClientSsoMode.Auto;
                    break;

                case "wsfed":
                    config.Mode = ClientSsoMode.WsFed;
                    break;

                case "saml2":
                    config.Mode = ClientSsoMode.Saml2;
                    break;

                // Unknown schemes are rejected rather than treated as a default mode.
                default:
                    throw new NotSupportedException("SSO configuration scheme " + replyUri.Scheme + " is not supported");
            }

            // Restores an https URI for LoginUri; the sso- settings were only carried in the
            // custom scheme.
            builder.Scheme = "https://";
            string query = builder.Query.TrimStart('?');

            foreach (string part in query.Split('&'))
            {
                if (part.StartsWith("sso-acs=", StringComparison.OrdinalIgnoreCase))
                {
                    // Splits only on the first '=' so escaped values containing '=' stay whole; a
                    // part with no '=' throws here.
                    config.AcsUri = new Uri(Uri.UnescapeDataString(part.Split(new[] { '=' }, 2)[1]));
                    // Removes each recognized parameter so that only the login endpoint's own
                    // query remains; this removes every identical occurrence in the string.
                    query = query.Replace(part, "");
                }
                else if (part.StartsWith("sso-post=", StringComparison.OrdinalIgnoreCase))
                {
                    // A non-numeric value parses to null, and null != 0 is true, so the flag ends
                    // up set.
                    config.UsePost = parseIntValue(part) != 0;
                    query = query.Replace(part, "");
                }
                else if (part.StartsWith("sso-defname=", StringComparison.OrdinalIgnoreCase))
                {
                    config.PassUsername = parseIntValue(part) != 0;
                    query = query.Replace(part, "");
                }
                else if (part.StartsWith("sso-defdomain=", StringComparison.OrdinalIgnoreCase))
                {
                    config.PassDomainHint = parseIntValue(part) != 0;
                    query = query.Replace(part, "");
                }
                else if (part.StartsWith("sso-refresh=", StringComparison.OrdinalIgnoreCase))
                {
                    config.RefreshTokenAvailable = parseIntValue(part) != 0;
                    query = query.Replace(part, "");
                }
                else if (part.StartsWith("sso-rs=", StringComparison.OrdinalIgnoreCase))
                {
                    config.RelayState = Uri.UnescapeDataString(part.Split(new[] { '=' }, 2)[1]);
                    query = query.Replace(part, "");
                }
                else if (part.StartsWith("sso-display=", StringComparison.OrdinalIgnoreCase))
                {
                    config.DisplayName = Uri.UnescapeDataString(part.Split(new[] { '=' }, 2)[1]);
                    query = query.Replace(part, "");
                }
                else if (part.StartsWith("sso-id=", StringComparison.OrdinalIgnoreCase))
                {
                    config.SsoId = Uri.UnescapeDataString(part.Split(new[] { '=' }, 2)[1]);
                    query = query.Replace(part, "");
                }
                else if (part.StartsWith("sso-saml-pb=", StringComparison.OrdinalIgnoreCase))
                {
                    config.SendSamlProtocolBinding = parseIntValue(part) != 0;
                    query = query.Replace(part, "");
                }
            }

            if (config.Mode != ClientSsoMode.Auto)
            {
                // The query is rewritten only if something was removed, leaving the endpoint's own
                // query untouched otherwise.
                if (query != builder.Query.TrimStart('?'))
                {
                    // Removals leave empty slots between '&' separators; these are collapsed and
                    // trimmed.
                    builder.Query = query.Replace("&&", "&").Trim('&');
                }

                // Port 443 is the https default; -1 keeps it out of the resulting URI.
                if (builder.Port == 443)
                {
                    builder.Port = -1;
                }

                config.LoginUri = builder.Uri;
            }
            return config;
        }

        private static int? parseIntValue(string part)
        {
            if (part == null)
            {
                return null;
            }

            int eqIndex = part.IndexOf('=');
            if (eqIndex == -1)
            {
                return null;
            }

            int retVal;
            if (int.TryParse(Uri.UnescapeDataString(part.Substring(eqIndex + 1)), out retVal))
            {
                return retVal;
            }
            else
            {
                return null;
            }
        }
    }
}
