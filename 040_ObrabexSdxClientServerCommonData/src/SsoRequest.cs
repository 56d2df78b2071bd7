/*
 * Builds the sign-in request that a client sends to a single sign-on provider, then pulls a token
 * out of the provider's reply. Create works by the configured mode. For SAML 2 it writes an
 * AuthnRequest document and sends it either deflated in the login URL query or as form post
 * fields. For WS-Federation and OpenID it adds query parameters to the login URL. Create fills Id,
 * State, Nonce and Configuration, and ExtractToken checks the reply against them, so the same
 * instance must be kept between the two calls. Every accepted reply becomes the UTF-8 bytes of a
 * SAML assertion element; for OpenID this is a synthetic assertion that carries the authorization
 * code.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.IO;
using System.IO.Compression;
using System.Diagnostics.CodeAnalysis;

namespace Obrabex.Sdx.ClientServer.CommonData
{
    /// <summary>
    /// One pending sign-in attempt. Url, and PostData when it is set, tell the caller where to send
    /// the user and how.
    /// </summary>
    public class SsoRequest
    {
        /// <summary>
        /// Prefixed with "id-" and sent only as the AuthnRequest ID in SAML mode; the other modes
        /// do not send it.
        /// </summary>
        public string Id;
        /// <summary>
        /// Echoed back as RelayState, as wctx, or inside the OpenID state. An empty State turns off
        /// the RelayState/wctx check in ExtractToken.
        /// </summary>
        public string State;
        public Uri Url;
        /// <summary>
        /// Set only in OpenID mode.
        /// </summary>
        public string Nonce;
        /// <summary>
        /// Set only for SAML with UsePost; it is null in every other case.
        /// </summary>
        public List<KeyValuePair<string, string>> PostData;
        public ClientSsoConfiguration Configuration;
        /// <summary>
        /// Returns null for any mode other than SAML 2, WS-Federation and OpenID. defaultUserName
        /// is sent only when PassUsername is set, except for the OpenID domain_hint, and each mode
        /// adds its own check on the name.
        /// </summary>
        public static SsoRequest Create( ClientSsoConfiguration sso, string defaultUserName, string state = null )
        {
            var r = new SsoRequest()
            {
                Id = "id-" + Guid.NewGuid().ToString(),
                Configuration = sso,
            };  

            // A state passed in by the caller wins; otherwise State is a GUID of 32 hex digits
            // with no dashes. State is therefore never null after this line, and the empty-string
            // checks below only skip an empty state that the caller passed in.
            r.State = state ?? Guid.NewGuid().ToString("n");

            if (sso.Mode == ClientSsoMode.Saml2 )
            {
                XNamespace samlp = "urn:oasis:names:tc:SAML:2.0:protocol";
                XNamespace saml = "urn:oasis:names:tc:SAML:2.0:assertion";

                // ProtocolBinding and Subject evaluate to null when their conditions fail, and
                // XElement skips null content, so those parts are simply left out. A Subject is
                // added only for a user name that contains '@'.
                XDocument document = new XDocument(
                    new XElement(samlp + "AuthnRequest",
                        new XAttribute("ID", r.Id ),
                        new XAttribute("Version", "2.0"),
                        new XAttribute("IssueInstant", DateTime.UtcNow),
                        sso.SendSamlProtocolBinding ?
                            new XAttribute("ProtocolBinding", "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST") : null,
                        new XAttribute("Destination", sso.LoginUri.AbsoluteUri),
                        new XAttribute("AssertionConsumerServiceURL", sso.AcsUri),
                        new XElement(saml + "Issuer", sso.AcsUri),
                        new XElement(samlp + "NameIDPolicy",
                            new XAttribute("AllowCreate", true )),
                        (defaultUserName?.Contains("@") == true && sso.PassUsername) ? new XElement(saml + "Subject",
                            new XElement(saml + "NameID",
                                new XAttribute("Format", "urn:oasis:names:tc:SAML:1.1:nameid-format:unspecified"),
                                defaultUserName)) : null));

                MemoryStream stream = new MemoryStream();
                // UTF-8 without a byte order mark, so the serialized bytes begin directly with the
                // XML declaration.
                var writerSettings = new XmlWriterSettings()
                {
                    OmitXmlDeclaration = false,
                    Encoding = new UTF8Encoding( false )
                };
                // Disposing the writer flushes it into the stream, so the bytes are complete only
                // after this statement.
                using (XmlWriter writer = XmlWriter.Create(stream, writerSettings))
                    document.WriteTo(writer);

                stream.Position = 0;

                // Redirect binding: the request is deflated and then Base64 encoded. The POST
                // branch below Base64-encodes the plain bytes.
                if (sso.UsePost == false)
                {
                    UriBuilder url = new UriBuilder( sso.LoginUri );
                    WebAccessLinkHelper.AppendQuery( url, "SAMLRequest", ToDeflateEncoded(stream.ToArray()));
                    if (!string.IsNullOrEmpty(r.State))
                        WebAccessLinkHelper.AppendQuery( url, "RelayState", r.State );

                    r.Url = url.Uri;
                }
                else
                {
                    // POST binding: Url is the bare login URI, and the caller must submit PostData
                    // to it as form fields.
                    r.Url = sso.LoginUri;
                    r.PostData = new List<KeyValuePair<string, string>>();
                    r.PostData.Add(new KeyValuePair<string, string>("SAMLRequest", Convert.ToBase64String(stream.ToArray())));
                    if (!string.IsNullOrEmpty(r.State))
                        r.PostData.Add(new KeyValuePair<string, string>("RelayState", r.State));
                }
            }
            else if ( sso.Mode == ClientSsoMode.WsFed )
            {
                // wctx carries State so that ExtractToken can compare it with the posted wctx; wct
                // is the current UTC time in round-trip format.
                UriBuilder url = new UriBuilder(sso.LoginUri);
                WebAccessLinkHelper.AppendQuery(url, "wa", "wsignin1.0");
                WebAccessLinkHelper.AppendQuery(url, "wctx", r.State ?? string.Empty);
                WebAccessLinkHelper.AppendQuery( url, "wct", DateTime.UtcNow.ToString("o"));
                // A wtrealm that is already in the configured login URI is not added again. The
                // test is a plain substring match on the query.
                if ( !sso.LoginUri.Query.Contains("wtrealm=") )
                    WebAccessLinkHelper.AppendQuery(url, "wtrealm", sso.AcsUri.AbsoluteUri);
                if (!string.IsNullOrWhiteSpace(defaultUserName) && sso.PassUsername)
                    WebAccessLinkHelper.AppendQuery(url, "username", defaultUserName);
                r.Url = url.Uri;
            }
            else if ( sso.Mode == ClientSsoMode.OpenId )
            {
                UriBuilder url = new UriBuilder(sso.LoginUri);
                // A fresh nonce for each request. ExtractToken rebuilds the expected state from
                // Nonce and State, so neither may change between the two calls.
                r.Nonce = Guid.NewGuid().ToString();
                WebAccessLinkHelper.AppendQuery(url, "nonce", r.Nonce);
                WebAccessLinkHelper.AppendQuery(url, "state", r.buildMobileFlowState() );
                if (!sso.LoginUri.Query.Contains("redirect_uri"))
                    WebAccessLinkHelper.AppendQuery(url, "redirect_uri", sso.AcsUri.AbsoluteUri);
                // Hints are sent only for names that look like e-mail addresses shorter than 150
                // characters. login_hint also needs PassUsername and is skipped when the part
                // before the first '@' contains "discover+" in any case.
                if (!string.IsNullOrWhiteSpace(defaultUserName) && defaultUserName.Contains("@") && defaultUserName.Length < 150 )
                {
                    // Keycloak has a 150 character maximum for email addresses
                    // https://www.keycloak.org/docs-api/latest/javadocs/org/keycloak/models/cache/infinispan/entities/CachedUser.html#getEmail()
                    if ( sso.PassUsername && !sso.LoginUri.Query.Contains( "login_hint=") && 
                        defaultUserName.Split('@')[0].IndexOf( "discover+", StringComparison.OrdinalIgnoreCase ) == -1 )
                        WebAccessLinkHelper.AppendQuery(url, "login_hint", defaultUserName);
                    if ( sso.PassDomainHint && !sso.LoginUri.Query.Contains("domain_hint=")) 
                        WebAccessLinkHelper.AppendQuery(url, "domain_hint", defaultUserName.Split('@').Last());
                }
                r.Url = url.Uri;
            }
            else
                return null;

            return r;
        }
        /// <summary>
        /// For example, nonce "n1" and State "s1" give "OIDC-M1/n1/s1". The returned state must
        /// equal this exact string.
        /// </summary>
        private string buildMobileFlowState()
        {
            return "OIDC-M1/" + this.Nonce + "/" + this.State;
        }

        /// <summary>
        /// Used for every parse of provider XML: DTD processing is prohibited and no resolver is
        /// set, so a reply that contains a DOCTYPE throws instead of loading.
        /// </summary>
        private static XmlReaderSettings createSafeReaderSettings()
        {
            return new XmlReaderSettings()
            {
                DtdProcessing = DtdProcessing.Prohibit,
                XmlResolver = null
            };
        }

        /// <summary>
        /// Returns null unless url is the configured ACS address and carries a reply that matches
        /// this request. The address check compares scheme, host, port and path without case and
        /// without a trailing slash, and ignores the query. headers must not be null. Content-Type
        /// is compared exactly, so a value with a charset suffix is not read as form data.
        /// </summary>
        public byte[] ExtractToken(string url, byte[] postData, IEnumerable<KeyValuePair<string,string>> headers )
        {
            if (new Uri(url).GetLeftPart(UriPartial.Path).TrimEnd('/').Equals(
                Configuration.AcsUri.GetLeftPart(UriPartial.Path).TrimEnd('/'), StringComparison.OrdinalIgnoreCase))
            {
                var contentType = headers.FirstOrDefault(x => string.Equals(x.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)).Value;
                
                if (Configuration.Mode == ClientSsoMode.OpenId )
                {
                    // An OpenID reply is read from the body when it is posted as form data, and
                    // from the URL query otherwise.
                    var qs = WebAccessLinkHelper.ParseQuery(
                        postData != null && contentType == "application/x-www-form-urlencoded" ? System.Text.Encoding.UTF8.GetString(postData) : new Uri(url).Query, StringComparer.OrdinalIgnoreCase);
                    // A reply whose state differs from this request's nonce/State string yields
                    // null, as does a reply with an empty code.
                    if (qs["state"].FirstOrDefault() == this.buildMobileFlowState())
                    {
                        // fake SAML assertion that contains the openId details required for controller
                        var code = qs["code"].FirstOrDefault();
                        if (!string.IsNullOrEmpty(code))
                            return XmlToBinary(BuildPseudoSamlAssertionElement(code, this.Nonce, this.Configuration.SsoId, this.Configuration.AcsUri.AbsoluteUri));
                    }
                    return null;
                }
                else if (postData != null && contentType == "application/x-www-form-urlencoded")
                {
                    var postParams = WebAccessLinkHelper.ParseQuery(System.Text.Encoding.UTF8.GetString(postData), StringComparer.OrdinalIgnoreCase);
                    // SAML echoes State as RelayState and WS-Federation as wctx. When this request
                    // has no State, any value is accepted.
                    var relayState = postParams[Configuration.Mode == ClientSsoMode.Saml2 ? "RelayState" : "wctx"].FirstOrDefault();
                    if (string.IsNullOrEmpty(State)
                        || relayState == State)
                    {
                        // SAML & WsFed...
                        var responseText = postParams[Configuration.Mode == ClientSsoMode.Saml2 ? "SAMLResponse" : "wresult"].FirstOrDefault();
                        if (responseText != null)
                        {
                            XDocument document;
                            // SAMLResponse is Base64 of the XML bytes, while wresult is the XML
                            // text itself.
                            if (Configuration.Mode == ClientSsoMode.Saml2)
                            {
                                var responseBytes = Convert.FromBase64String(responseText);

                                // PreserveWhitespace keeps whitespace-only text inside the
                                // assertion, so it carries through into the token bytes.
                                using (MemoryStream stream = new MemoryStream(responseBytes))
                                using (XmlReader reader = XmlReader.Create(stream, createSafeReaderSettings()))
                                    document = XDocument.Load(reader, LoadOptions.PreserveWhitespace);
                            }
                            else
                            {
                                using (XmlReader reader = XmlReader.Create(new StringReader(responseText), createSafeReaderSettings()))
                                    document = XDocument.Load(reader, LoadOptions.PreserveWhitespace);
                            }

                            return assertionToToken(document);
                        }
                    }
                }
                else if (postData == null && Configuration.Mode == ClientSsoMode.Saml2)
                {
                    // GET with compressed encoded assertion
                    var qs = WebAccessLinkHelper.ParseQuery(new Uri(url).Query, StringComparer.OrdinalIgnoreCase );
                    // Redirect-binding reply: SAMLResponse is Base64 of deflated XML, and
                    // FromDeflateEncoded reverses that.
                    var response = qs["SAMLResponse"].FirstOrDefault();
                    var relayState = qs[Configuration.Mode == ClientSsoMode.Saml2 ? "RelayState" : "wctx"].FirstOrDefault();
                    if (string.IsNullOrEmpty(State)
                        || relayState == State)
                    {
                        if (response != null)
                        {
                            byte[] responseBytes = FromDeflateEncoded(response);

                            // Unlike the POST branch, this load does not preserve whitespace-only
                            // text.
                            using (MemoryStream stream = new MemoryStream(responseBytes))
                            using (XmlReader reader = XmlReader.Create(stream, createSafeReaderSettings()))
                                return assertionToToken(XDocument.Load(reader));
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Shapes an OpenID authorization code as an unsigned SAML 2 assertion so that it travels
        /// like a SAML token. The four inputs become Attribute elements named by claim URIs, beside
        /// a transient NameID and a NotOnOrAfter 15 minutes after dt.
        /// </summary>
        public static XElement BuildPseudoSamlAssertionElement(string code, string nonce, string ssoId, string redirectUri)
        {
            XNamespace ns = "urn:oasis:names:tc:SAML:2.0:assertion";

            // The same GUID is used in the ID attribute, prefixed "_", and in the NameID, prefixed
            // "OpenId:".
            string assertionId = Guid.NewGuid().ToString();
            DateTime dt = DateTime.UtcNow;

            return new XElement(ns + "Assertion",
                new XAttribute("IssueInstant", DateTime.UtcNow),
                new XAttribute( "Version", "2.0"),
                new XAttribute( "ID", "_" + assertionId ),
                new XElement( ns + "Issuer", 
                    new XAttribute("Format", "urn:oasis:names:tc:SAML:1.1:nameid-format:unspecified"), "OpenId2Saml" ),
                new XElement(ns + "Subject",
                    new XElement(ns + "NameID",
                        new XAttribute("Format", "urn:oasis:names:tc:SAML:2.0:nameid-format:transient"), "OpenId:" + assertionId ),
                    new XElement(ns + "SubjectConfirmation",
                        new XAttribute("Method", "urn:oasis:names:tc:SAML:2.0:cm:bearer")
                    )
                ),
                new XElement(ns + "Conditions", 
                    new XAttribute( "NotOnOrAfter", dt.AddMinutes(15))),
                new XElement(ns + "AuthnStatement",
                    new XAttribute("AuthnInstant", dt),
                    new XElement(ns + "AuthnContext", new XElement( ns + "AuthnContextClassRef", "urn:oasis:names:tc:SAML:2.0:ac:classes:unspecified"))
                ),
                new XElement( ns + "AttributeStatement",
                    new Dictionary<string,string> {
                        {  "http://sdx.obrabex.com/identity/v1/claims/openidsaml/code", code },
                        {  "http://sdx.obrabex.com/identity/v1/claims/openidsaml/nonce",  nonce },
                        {  "http://sdx.obrabex.com/identity/v1/claims/openidsaml/ssoid", ssoId },
                        {  "http://sdx.obrabex.com/identity/v1/claims/openidsaml/redirect_uri", redirectUri },
                        }.Select( x => 
                            new XElement(ns + "Attribute", 
                                new XAttribute( "Name", x.Key), 
                                new XElement(ns + "AttributeValue", x.Value)))
                    )
                );
        }

        /// <summary>
        /// Takes the first SAML 2 Assertion anywhere in the document and falls back to a SAML 1.0
        /// namespace one. A reply with neither gives null.
        /// </summary>
        private static byte[] assertionToToken(XDocument doc)
        {
            XElement assertion = doc.Descendants(XName.Get("Assertion", "urn:oasis:names:tc:SAML:2.0:assertion")).FirstOrDefault() ??
                doc.Descendants(XName.Get("Assertion", "urn:oasis:names:tc:SAML:1.0:assertion")).FirstOrDefault();

            if (assertion == null)
                return null;

            return XmlToBinary(assertion);
        }

        /// <summary>
        /// Writes only the element, as UTF-8 with no BOM, no declaration and no indentation.
        /// CloseOutput false keeps the MemoryStream open after the writer is disposed, so ToArray
        /// can still read it.
        /// </summary>
        public static byte[] XmlToBinary( XElement assertion )
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings()
                {
                    OmitXmlDeclaration = true,
                    Indent = false,
                    Encoding = new UTF8Encoding( false ),
                    NewLineHandling = NewLineHandling.None,
                    CloseOutput = false
                }))
                    assertion.WriteTo(writer);

                return stream.ToArray();
            }
        }

        /// <summary>
        /// Raw DEFLATE with no zlib or gzip header, then Base64, which is the encoding the SAML
        /// redirect binding uses. The deflate stream must be disposed before ToArray so that its
        /// final block is flushed.
        /// </summary>
        public static string ToDeflateEncoded(byte[] request)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (DeflateStream gzipStream = new DeflateStream(stream, CompressionMode.Compress))
                    gzipStream.Write(request, 0, request.Length);

                return Convert.ToBase64String(stream.ToArray());
            }
        }

        /// <summary>
        /// Reverses ToDeflateEncoded. Bad Base64 throws FormatException, and corrupt compressed
        /// data throws from the deflate stream.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "DeflateStream does not own input")]
        public static byte[] FromDeflateEncoded(string encoded)
        {
            byte[] encodedBytes = Convert.FromBase64String(encoded);

            using (MemoryStream stream = new MemoryStream())
            using (MemoryStream encodedStream = new MemoryStream(encodedBytes, false))  // Disposed by deflate call
            using (DeflateStream deflate = new DeflateStream(encodedStream, CompressionMode.Decompress))
            {
                // The second argument is only the copy buffer size, not a limit on the output
                // length. An empty encoded string makes it zero, which CopyTo rejects.
                deflate.CopyTo(stream, encodedBytes.Length);
                deflate.Close(); // Ensure we're all done with incoming stream
                byte[] decompressed = stream.ToArray();
                return decompressed;
            }
        }
    }
}
