/*
 * Runs every Sdx server operation (media access, media registration and search, account,
 * registration, partner, token exchange and web reply) through one generic dispatcher,
 * callService, and shapes the results and errors for the caller. Before each call the dispatcher
 * checks disposal and a process-wide quarantine, adjusts TLS settings and lazily creates a
 * ServiceConnectionInternal that hands out proxies. It then stamps the proxy's headers with
 * credentials, header overrides, the time zone offset and a random request id, and runs the
 * operation delegate inside a SecretSerializerXmlContext keyed by a hash of that id and the client
 * cookie. Per-instance state is the server, the credentials, the overrides and the last-call
 * timing. Static state is the TLS enforcement setting and a quarantine exception; once
 * TranslateException stores one, every later call on every instance throws it. The reply methods
 * open a second, short-lived connection authenticated by a reply token.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Authentication;
using System.Text;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Win32;
using Obrabex.Common.Crypto;
using Obrabex.Common.RestClient;
using Obrabex.Sdx.ClientServer.CommonData;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CommonData.Search;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.ClientServer.CSLib.WS;
using Obrabex.Sdx.ClientServer.CSLib.reply;

namespace Obrabex.Sdx.ClientServer.CSLib
{
	/// <summary>
	/// A connection object providing access to Sdx server services.
	/// </summary>
	public class ServiceConnection : MarshalByRefObject, IServiceConnection, IDisposable
	{
		/// <summary>
		/// Shared by all instances; ConfirmUploadLocation uses it to turn the raw XmlElement
		/// returned by the media service into a typed UploadLocation.
		/// </summary>
		private static XmlSerializer s_xmlSerializer = new XmlSerializer(typeof(UploadLocation));
		/// <summary>
		/// Created on the first callService with the server and timeout known at that moment, and
		/// released in Dispose; later changes to Timeout do not reach an already created
		/// connection.
		/// </summary>
		private ServiceConnectionInternal _currentConnection;
		/// <summary>
		/// Replaced in the finally block of every callService, so it describes the most recent call
		/// whether that call returned or threw.
		/// </summary>
		private LastCallInformation _lastCall;
		/// <summary>
		/// Applied to the proxy headers only when non-null. The cookie and language are written
		/// before the request hash is finalised, and the IP is written after it.
		/// </summary>
		private string _ipOverride, _cookieOverride ,_languageOverride;
        private string _server;
		private string _username;
		/// <summary>
		/// Owned by this instance and disposed in Dispose(true); the caller keeps its own argument.
		/// </summary>
		private Secret _password;
		/// <summary>
		/// Read only when _currentConnection is first created in callService.
		/// </summary>
		private int? _timeout;
        /// <summary>
        /// Null when the CSLib.EnforceTlsPolicies app setting is absent; InitializeCrypto then
        /// falls back to the EnforceTlsPolicies property.
        /// </summary>
        private static bool? _enforceTlsPolicies;
        /// <summary>
        /// Set by TranslateException when a fault carries the quarantine subcode. callService
        /// throws it before doing any work on any instance, and no code here clears it.
        /// </summary>
        private static Exception s_quarantine = null;


        /// <summary>
        /// Runs once per AppDomain before first use; bool.Parse throws on a value that is not
        /// "true" or "false", which makes the type initializer fail.
        /// </summary>
        static ServiceConnection()
        {
            if (System.Configuration.ConfigurationManager.AppSettings["CSLib.EnforceTlsPolicies"] != null)
            {
                // When present, this setting takes precedence over the EnforceTlsPolicies
                // property, because InitializeCrypto evaluates _enforceTlsPolicies ??
                // EnforceTlsPolicies.
                _enforceTlsPolicies = bool.Parse(System.Configuration.ConfigurationManager.AppSettings["CSLib.EnforceTlsPolicies"]);
            }
            // A missing CSLib.Trace setting is treated as "false".
            DebugInfo.Enabled = bool.Parse(System.Configuration.ConfigurationManager.AppSettings["CSLib.Trace"] ?? "false");
            // Default for the property; it only matters when the app setting is absent or is
            // changed later through the setter.
            EnforceTlsPolicies = true;
        }

        /// <summary>
        /// Constructs a new connection object specifying no username/password credentials.
        /// </summary>
        public ServiceConnection()
            : this(null, null, (Secret)null)
        {
        }

        /// <summary>
        /// Constructs a new connection object to the specified server specifying no username/password credentials.
        /// </summary>
        /// <param name="server">The server name.</param>
        public ServiceConnection(string server)
            : this(server, null, (Secret)null)
        {
        }

        /// <summary>
        /// Constructs a new connection object to the specified server specifying a username/password credentials.
        /// </summary>
        /// <param name="server">The server name.</param>
        /// <param name="username">The username to be used in communication.</param>
        /// <param name="password">The password to be used in communication.</param>
        public ServiceConnection(string server, string username, SecretSerializerProtected password)
            : this(server, username, password.Secret)
        {
            
        }

        /// <summary>
        /// Captured once, from the local zone at construction time. callService sends it as whole
        /// seconds; for example UTC+02:00 becomes 7200.
        /// </summary>
        private TimeSpan _tz = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);

		/// <summary>
		/// Constructs a new connection object to the specified server specifying a username/password credentials.
		/// </summary>
		/// <param name="server">The server name.</param>
		/// <param name="username">The username to be used in communication.</param>
		/// <param name="password">The password to be used in communication.</param>
        public ServiceConnection(string server, string username, Secret password)
        {
            // May be null; it is handed unchanged to ServiceConnectionInternal on the first call.
            _server = server;

            if (password != null)
            {
                // The instance keeps and later disposes the object returned by Copy, not the
                // caller's Secret.
                _password = password.Copy();

                if (string.IsNullOrEmpty(username))
                {
                    // With no username given, a "$token:" style secret can supply one; otherwise
                    // the result is null and the anonymous name below is used.
                    username = tokenToUsername(password);
                }
            }

            // Guarantees a non-null username; callService also repeats this fallback when it
            // builds the security header.
            _username = username ?? "anonymous@user";
            // Defaults to true when CSLib.ExtraProtection is absent; a non-boolean value makes the
            // constructor throw.
            ExtraProtection = bool.Parse(System.Configuration.ConfigurationManager.AppSettings["CSLib.ExtraProtection"] ?? "true");
        }

        /// <summary>
        /// Decodes a copy of the secret and, if it begins with "$token:", returns the text between
        /// that prefix and the next colon. For example, "$token:alice:xyz" has its second colon at
        /// index 12, so Substring(7, 5) yields "alice".
        /// </summary>
        private static string tokenToUsername(Secret password)
        {
            if (password == null)
            {
                return null;
            }

            string text = null;
            // Works on an unprotected copy inside a using block, so the plaintext Secret is
            // disposed on every path.
            using (Secret plain = password.Copy().Unprotect())
            {
                try
                {
                    // The plaintext string is zeroized in the finally block on both early returns
                    // as well as on exceptions.
                    text = plain.ToUnprotectedString();
                    if (text.StartsWith("$token:"))
                    {
                        return text.Substring(7, text.IndexOf(':', 8) - 7);
                    }
                    return null;
                }
                finally
                {
                    Secret.Zeroize(text);
                }
            }
        }


        /// <summary>
        /// Returns the configured server name.
        /// </summary>
        public string Server
        {
            get
            {
                return _server;
            }
        }

        /// <summary>
        /// Returns the configure logon name.
        /// </summary>
        public string UserName
        {
            get
            {
                return _username;
            }
        }

        /// <summary>
        /// Set this IP to override the IP detected by Sdx Server.
        /// The parameter is taken from SDX Gateway header item IPAddress
        /// </summary>
        public string IPAddressOverride
        {
            // Only copied into the client version header by the next callService, after the
            // request hash is computed.
            get
            {
                return _ipOverride;
            }
            set
            {
                _ipOverride = value;
            }
        }


        /// <summary>
        /// Replaces the cookie in the client version header before hashing, so the overriding value
        /// becomes part of the digest that keys the XML context.
        /// </summary>
        public string CookieOverride
        {
            get
            {
                return _cookieOverride;
            }
            set
            {
                _cookieOverride = value;
            }
        }

        /// <summary>
        /// Written into the client version header on each call when non-null; null keeps whatever
        /// language the proxy already carries.
        /// </summary>
        public string LanguageOverride
        {
            get
            {
                return _languageOverride;
            }
            set
            {
                _languageOverride = value;
            }
        }


        /// <summary>
        /// Sent to the server as (int)TotalSeconds, so fractions of a second are dropped.
        /// </summary>
        public TimeSpan TimeZoneOffset
        {
            get { return _tz; }
            set { _tz = value; } 
        }

        /// <summary>
        /// Set this if non-default timeout is required for this instance.
        /// </summary>
        public int? Timeout
        {
            // Takes effect only if set before the first call on this instance.
            get
            {
                return _timeout;
            }
            set
            {
                _timeout = value;
            }
        }

        /// <summary>
        /// Enforces the use of TLS 1.2 if possible.
        /// </summary>
        public static bool EnforceTlsPolicies { get; set; }

        /// <summary>
        /// Maps exceptions from a call into the types callers catch. WebException passes through
        /// unchanged, InvalidOperationException becomes a synthetic internal-error SOAP fault, and
        /// SOAP 1.2 sender or receiver faults are mapped by their first subcode. Any other
        /// exception, or an unmatched fault, is returned as the same instance.
        /// </summary>
        public static Exception TranslateException(Exception ex)
        {
            if (ex is WebException)
            {
                return ex;
            }

            if (ex is InvalidOperationException)
            {
                // Only a message with the UIFriendly flag is shown as it is; any other message is
                // replaced by the fixed internal-error text in the resulting fault.
                var msg = ((ex.Data["UIFriendly"] as bool?) ?? false) ?
                    ex.Message : "An internal error occurred. Please try again later.";

                // SOAP 1.2 envelope namespace, used to qualify both subcode names of the fault
                // built below.
                var namespaceUri = "http://www.w3.org/2003/05/soap-envelope";

                // The nesting (InternalError outside, GeneralFailure inside) matches the shape
                // read from incoming faults below, SubCode.Code and then SubCode.SubCode.Code.
                var faultSubCode = new SoapFaultSubCode(
                    new XmlQualifiedName(CPFaultCode.InternalError.Code, namespaceUri),
                    new SoapFaultSubCode(new XmlQualifiedName(CPFaultSubCode.GeneralFailure.SubCode, namespaceUri))
                    );

                // Tells the receiver of the wrapped exception that retrying is the suggested
                // action.
                CPFaultDetails detail = new CPFaultDetails
                {
                    SuggestedActions = SuggestedActions.Retry
                };

                // Serialises the detail object to text and reloads it, because SoapException takes
                // the detail as an XML node.
                XmlSerializer faultSerializer = new XmlSerializer(typeof(CPFaultDetails));

                StringWriter faultWriter = new StringWriter();

                faultSerializer.Serialize(faultWriter, detail);

                XmlDocument doc = new XmlDocument();

                doc.Load(new StringReader(faultWriter.ToString()));

                // The original exception becomes the inner exception of the SoapException, and the
                // same detail object is attached to the outer ConnectionPointException.
                return new ConnectionPointException(new SoapException(msg, Soap12FaultCodes.ReceiverFaultCode, null, null, doc.DocumentElement, faultSubCode, ex),
                    detail);
            }

            var spex = ex as SoapException;
            if (spex != null)
            {
                // Faults with any other top-level code fall through and are returned unchanged.
                if (spex.Code == Soap12FaultCodes.SenderFaultCode ||
                    spex.Code == Soap12FaultCodes.ReceiverFaultCode)
                {
                    // Only the first subcode level is required here; the second level is checked
                    // separately in each branch that uses it.
                    if (spex.SubCode != null && spex.SubCode.Code != null)
                    {
                        if (spex.SubCode.Code.Name == CPFaultCode.Authentication.Code)
                        {
                            // InvalidCredentialException derives from AuthenticationException, so
                            // a caller catching AuthenticationException receives both the
                            // unknown-credentials case and every other authentication fault.
                            if (spex.SubCode.SubCode != null && spex.SubCode.SubCode.Code.Name == CPFaultSubCode.UnknownUsernameOrPassword.SubCode)
                            {
                                ex = new InvalidCredentialException(spex.Message, new ConnectionPointException(spex, new CPFaultDetails(spex)));
                            }
                            else
                            {
                                ex = new AuthenticationException(spex.Message, new ConnectionPointException(spex, new CPFaultDetails(spex)));
                            }
                        }
                        else if (spex.SubCode.Code.Name == CPFaultCode.AccessDenied.Code)
                        {
                            // Access-denied faults get their own exception type, with the fault
                            // details parsed from the SoapException.
                            ex = new AccessDeniedException(spex, new CPFaultDetails(spex));
                        }
                        else if ((spex.SubCode.Code.Name == CPFaultCode.InternalError.Code) ||
                            (spex.SubCode.Code.Name == CPFaultCode.InvalidParameter.Code))
                        {
                            // Internal-error and invalid-parameter faults share one wrapper,
                            // carrying details parsed from the fault.
                            ex = new ConnectionPointException(spex, new CPFaultDetails(spex));

                            if (spex.SubCode.SubCode != null && spex.SubCode.SubCode.Code.Name == CPFaultSubCode.Quarantine.SubCode)
                            {
                                // Stored in static state, so this one fault blocks all later calls
                                // in the process.
                                s_quarantine = ex;
                            }
                        }
                    }
                }
            }
            // When nothing matched, this is still the incoming instance, and callService relies on
            // that identity to rethrow with the original stack.
            return ex;
        }

        /// <summary>
        /// Access media associated with the specified Media Id.
        /// </summary>
        /// <param name="mediaId">Media Id of media to be accessed.</param>
        /// <returns>Media access information required to retrieve media.</returns>
        public MediaAccessInfo AccessMedia(MediaId mediaId)
        {
            // The delegate runs after callService has prepared the proxy headers; the value
            // returned by DebugInfo.Callback is what the caller receives.
            return callService<CustomBinding_IMediaAccess, MediaAccessInfo>(delegate(CustomBinding_IMediaAccess proxy)
                {
                    return DebugInfo.Callback("IMediaAccess.AccessMedia",
                        normalize(proxy.AccessMedia(mediaId)));
                });
        }

        /// <summary>
        /// Takes the plain AccessMedia route when every optional field of the request is null, and
        /// calls AccessMediaEx only when at least one is set.
        /// </summary>
        public MediaAccessInfo AccessMediaEx(MediaAccessRequest request)
        {
            if (request.AcceptedPolicyIds == null &&
                request.IntendedRecipients == null &&
                request.PacketData == null &&
                request.RequestIntents == null &&
                request.RecipientAccessCode == null)
            {
                return AccessMedia(request.MediaId);
            }

            return callService<CustomBinding_IMediaAccess, MediaAccessInfo>(delegate(CustomBinding_IMediaAccess proxy)
                {
                    return DebugInfo.Callback("IMediaAccess.AccessMediaEx",
                        normalize(proxy.AccessMediaEx(request)));
                });
        }
        public DownloadLocationInfo GetDownloadLocation(MediaAccessRequest request)
        {
            // Unlike the two access methods, this result is not passed through normalize.
            return callService<CustomBinding_IMediaAccess, DownloadLocationInfo>(delegate(CustomBinding_IMediaAccess proxy)
            {
                return DebugInfo.Callback("IMediaAccess.GetDownloadLocation", 
                    proxy.GetDownloadLocation(request));
            });
        }

        /// <summary>
        /// Replaces creator or user info whose UserPrincipalName is null or empty with null, so
        /// callers need only a null test. It changes the object it receives and returns that same
        /// object.
        /// </summary>
        private static MediaAccessInfo normalize(MediaAccessInfo info)
        {
            if (info.CreatorInfo != null &&
                string.IsNullOrEmpty(info.CreatorInfo.UserPrincipalName))
            {
                info.CreatorInfo = null;
            }
            if (info.UserInfo != null &&
                string.IsNullOrEmpty(info.UserInfo.UserPrincipalName))
            {
                info.UserInfo = null;
            }
            return info;
        }

        /// <summary>
        /// Obtains notes (information messages) relating to the specified media.
        /// </summary>
        /// <param name="mid">Media Id of media for which policy notes are requested.</param>
        /// <param name="policyNoteIds">Identifiers of policy notes to be returned. If NULL, all relevant policy notes are returned.</param>
        /// <returns>Requested policy notes.</returns>
        public PolicyNote[] GetPolicyNotes(MediaId mid, string[] policyNoteIds)
        {
            // A null policyNoteIds array is sent unchanged to the service.
            return callService<CustomBinding_IMediaAccess, PolicyNote[]>(delegate(CustomBinding_IMediaAccess proxy)
                {
                    return DebugInfo.Callback("IMediaAccess.GetPolicyNotes",
                        proxy.GetPolicyNotes(mid, policyNoteIds));
                });
        }

        /// <summary>
        /// Asks the gateway for the status of an envelope (and its key once it is ready).
        /// </summary>
        public EnvelopeInfo GetEnvelopeInfo(byte[] envelopeData, byte[] containerKey)
        {
            return callService<CustomBinding_IGateway, EnvelopeInfo>(delegate(CustomBinding_IGateway proxy)
                {
                    return DebugInfo.Callback("IGateway.GetEnvelopeInfo",
                        proxy.GetEnvelopeInfo(envelopeData, containerKey));
                });
        }

        /// <summary>
        /// Sends a web reader link to the specified user.
        /// </summary>
        /// <param name="mid">Media Id of media for which a link needs to be sent.</param>
        /// <param name="regInfo">User for which a link needs to be sent.</param>
        public void SendWebReaderLink(MediaId mid, UserRegistrationInfo regInfo)
        {
            // Void operations return a dummy int so they fit the generic callback signature.
            callService<CustomBinding_IMediaAccess, int>(delegate(CustomBinding_IMediaAccess proxy)
                {
                    proxy.SendWebReaderLink(mid, regInfo);
                    return DebugInfo.Callback("MediaAccess.SendWebReaderLink",
                        (int)0);
                });
        }

        public bool IsKnownMedia(IsKnownMediaRequest par)
        {
            // The service result is stored before it is passed to DebugInfo.Callback.
            return callService<CustomBinding_IMediaAccess, bool>((CustomBinding_IMediaAccess proxy) => {
                var r = proxy.IsKnownMedia(par);
                return DebugInfo.Callback("IMediaAccess.IsKnownMedia", r);
                    
            });
        }

        public string Ping()
        {
            // Runs before callService obtains a proxy for the ping.
            CSLibCustomProxy.ResetCachedProxies();
            return callService<CustomBinding_IPing, string>(delegate(CustomBinding_IPing proxy)
                {
                    return DebugInfo.Callback("IPing.Ping",
                        proxy.Ping());
                });
        }

        public UploadLocation ConfirmUploadLocation(DEMType demType, MediaId mid, MediaProperties mediaProperties, MediaContents contents)
        {
            return callService<CustomBinding_IMedia, UploadLocation>(delegate(CustomBinding_IMedia proxy)
            {
                // The content type is fixed to application/octet-stream for every upload location
                // request.
                XmlElement result = proxy.ConfirmUploadLocation(demType, mid, "application/octet-stream", mediaProperties, contents);

                // Writes the element to a string and reads it back so the static XmlSerializer can
                // deserialize it into UploadLocation.
                StringBuilder sb = new StringBuilder();
                using (XmlWriter w = XmlWriter.Create(sb))
                {
                    result.WriteTo(w);
                }
                using (var r = XmlReader.Create(new StringReader(sb.ToString())))
                {
                    return DebugInfo.Callback("IMedia.ConfirmUploadLocation", (UploadLocation)s_xmlSerializer.Deserialize(r));
                }
            });
        }

        public WebRequestInfo MultiPartGetUpload(string multipartUri, string contentType, int partNo, UploadPart part)
        {
            return callService<CustomBinding_IMedia, WebRequestInfo>(delegate(CustomBinding_IMedia proxy)
            {
                // The multipart calls return the service result directly, without
                // DebugInfo.Callback.
                return proxy.MultiPartGetUpload(multipartUri, contentType, partNo, part);
            });
        }

        public WebRequestInfo MultiPartComplete(string multipartUri, UploadPart[] parts)
        {
            return callService<CustomBinding_IMedia, WebRequestInfo>(delegate(CustomBinding_IMedia proxy)
            {
                return proxy.MultiPartComplete(multipartUri, parts);
            });
        }

        public void MultiPartAbort(string multipartUri)
        {
            callService<CustomBinding_IMedia, int>(delegate(CustomBinding_IMedia proxy)
            {
                proxy.MultiPartAbort(multipartUri);
                return 0;
            });
        }

        /// <summary>
        /// Registers a media with the server.
        /// </summary>
        /// <param name="demType">General DEM type of the media</param>
        /// <param name="mid">Media Id of the media to be registered.</param>
        /// <param name="mediaProperties">Properties of the media.</param>
        /// <param name="key">The key to be registered with the server. Only mediate (public key) of the asymmetric key pair is registered.</param>
        /// <param name="contents">Media contents. May be NULL.</param>
        /// <returns>Information about the media instance just registered.</returns>
        public MediaInfo Register(DEMType demType, MediaId mid, MediaProperties mediaProperties, Secret key, MediaContents contents)
        {
            // Raises the proxy timeout for this call by one tenth of the file length and restores
            // the original value afterwards.
            return callService<CustomBinding_IMedia, MediaInfo>(delegate(CustomBinding_IMedia proxy)
                {
                    int oldTimeout = proxy.Timeout;
                    try
                    {
                        if (contents != null && contents.FileInfo != null && contents.FileInfo.Length > 0)
                        {
                            // SoapHttpClientProtocol.Timeout is in milliseconds, so each 10 bytes
                            // add 1 ms; a 5,000,000-byte file on a 100,000 ms base gives 600,000
                            // ms.
                            proxy.Timeout = oldTimeout + (int)(contents.FileInfo.Length / 10);
                        }

                        return DebugInfo.Callback("IMedia.Register",
                            proxy.Register(demType, MediaFlags.None, mid, mediaProperties, SecretSerializerXmlContext.ToBinary(new SecretSerializerProtected(key), SecretProtection.ProtectedMemory), contents));
                    }
                    finally
                    {
                        // revert back to default value.
                        try
                        {
                            // Restoring is attempted even when Register throws, and a failure
                            // while restoring is ignored so it cannot hide the real result.
                            proxy.Timeout = oldTimeout;
                        }
                        catch
                        {
                            // noop
                        }
                    }
                });
        }

        /// <summary>
        /// Search for media matching the specified filter.
        /// </summary>
        /// <param name="filter">Filter to be applied. May be NULL.</param>
        /// <param name="components">Components to be returned by the search results.</param>
        /// <returns>Media list containing media information and total media count.</returns>
        public MediaSearchResult Search(Query filter, MediaInfoComponents components)
        {
            // Delegates with MediaSearchFlags.None.
            return Search(filter, components, MediaSearchFlags.None);
        }

        /// <summary>
        /// Search for media matching the specified filter.
        /// </summary>
        /// <param name="filter">Filter to be applied. May be NULL.</param>
        /// <param name="components">Components to be returned by the search results.</param>
        /// <param name="flags">Search media flags.</param>
        /// <returns>Media list containing media information and total media count.</returns>
        public MediaSearchResult Search(Query filter, MediaInfoComponents components, MediaSearchFlags flags)
        {
            return callService<CustomBinding_IMedia, MediaSearchResult>(delegate(CustomBinding_IMedia proxy)
                {
                    // A null filter is sent as a null buffer rather than an empty one.
                    byte[] filterBuffer = null;
                    if (filter != null)
                    {
                        filterBuffer = filter.Serialize();
                    }

                    return DebugInfo.Callback("IMedia.Search",
                        proxy.Search(filterBuffer, components, flags));
                });
        }

        public MediaSearchHistoryResult SearchMediaHistory(MediaId id, Query filter, MediaSearchFlags flags)
        {
            return callService<CustomBinding_IMedia, MediaSearchHistoryResult>(delegate(CustomBinding_IMedia proxy)
                {
                    byte[] filterBuffer = null;
                    if (filter != null)
                    {
                        filterBuffer = filter.Serialize();
                    }

                    return DebugInfo.Callback("IMedia.SearchMediaHistory",
                        proxy.SearchMediaHistory(id, filterBuffer, flags));
                });
        }

        public MediaInfo UpdateProperties(MediaId mid, MediaProperties mp)
        {
            return callService<CustomBinding_IMedia, MediaInfo>(delegate(CustomBinding_IMedia proxy)
                {
                    // Sends null for the requests-to-delete list; the three-argument overload
                    // below passes the caller's list.
                    return DebugInfo.Callback("IMedia.Update", proxy.Update(mid, mp, null));
                });
        }

        public void Delete(MediaId mid)
        {
            callService<CustomBinding_IMedia, int>(delegate(CustomBinding_IMedia proxy)
                {
                    proxy.Delete(mid);
                    return DebugInfo.Callback("IMedia.Delete", (int)0);
                });
        }

        public MediaInfo UpdateProperties(MediaId mid, MediaProperties mp, Guid[] requestsToDelete)
        {
            return callService<CustomBinding_IMedia, MediaInfo>(delegate(CustomBinding_IMedia proxy)
                {
                    return DebugInfo.Callback("IMedia.Update", proxy.Update(mid, mp, requestsToDelete));
                });
        }

        public MediaInfo SetMediaStatus(MediaId mid, MediaStatus status)
        {
            return callService<CustomBinding_IMedia, MediaInfo>(delegate(CustomBinding_IMedia proxy)
            {
                return DebugInfo.Callback("IMedia.SetStatus", proxy.SetStatus(mid, status));
            });
        }

        public MediaInfo Register(MediaId mid, MediaProperties mediaProperties, SecretSerializerProtected key, MediaContents contents)
        {
            // Uses DEMType.Automatic.
            return Register(DEMType.Automatic, mid, mediaProperties, key.Secret, contents);
        }

        public MediaInfo Register(DEMType demType, MediaId mid, MediaProperties mediaProperties, SecretSerializerProtected key, MediaContents contents)
        {
            // A null key is forwarded as a null Secret.
            return Register(demType, mid, mediaProperties, key == null ? null : key.Secret, contents);
        }

        public Guid SendAccessRequest(MediaId mid, string message, bool notifyOnDecision)
        {
            return callService<CustomBinding_IMediaAccess, Guid>(delegate(CustomBinding_IMediaAccess proxy)
                {
                    return DebugInfo.Callback("IMediaAccess.SendAccessRequest",
                        proxy.SendAccessRequest(mid, message, notifyOnDecision));
                });
        }


        public MediaInfo FindMedia(MediaId id, MediaInfoComponents components)
        {
            return FindMedia(id, components, MediaSearchFlags.None);
        }

        public MediaInfo FindMedia(MediaId id, MediaInfoComponents components, MediaSearchFlags flags)
        {
            // A single-clause And query that matches the mediaID field against the Guid of the
            // given id.
            Query q = new Query(new Expression(Operator.And,
                new GuidMatchClause("mediaID", id.MediaGuid)));

            MediaSearchResult result = Search(q, components, flags);

            // Returns the media only when exactly one item is found; zero or several matches both
            // give null.
            if (result.Status == MediaSearchResultStatus.ResultFound &&
                result.Data.Length == 1)
            {
                return result.Data[0];
            }

            return null;
        }

        public DateTime? RequestDeletion(AccountDeletionRequest deletionRequest)
        {
            return callService<CustomBinding_IAccount, DateTime?>(delegate(CustomBinding_IAccount proxy)
                {
                    return DebugInfo.Callback("IAccount.RequestDeletion",
                        proxy.RequestDeletion(deletionRequest));
                });
        }

        public string SaveUserSettings(byte[] xml)
        {
            return callService<CustomBinding_IAccount, string>(delegate(CustomBinding_IAccount proxy)
            {
                return DebugInfo.Callback("IAccount.SaveUserSettings",
                    proxy.SaveUserSettings(xml));
            });
        }

        /// <summary>
        /// Terminate current session.
        /// </summary>
        public void Logout()
        {
            callService<CustomBinding_IAccount, int>(delegate(CustomBinding_IAccount proxy)
                {
                    // Sends null as the device list, the same request that Logout(null) sends.
                    proxy.Logout(null);
                    return DebugInfo.Callback("IAccount.Logout",
                        (int)1);
                });
        }

        /// <summary>
        /// List all authenticated devices.
        /// </summary>
        public DeviceInfo[] ListDevices()
        {
            return callService<CustomBinding_IAccount, DeviceInfo[]>(delegate(CustomBinding_IAccount proxy)
            {
                DeviceInfo[] result = proxy.ListDevices();
                return DebugInfo.Callback("IAccount.ListDevices",
                    result);
            });
        }

        /// <summary>
        /// Terminate specified sessions.
        /// </summary>
        /// <param name="deviceIds">The ids of devices to be logged out. NULL for all devices.</param>
        public void Logout(string[] deviceIds)
        {
            callService<CustomBinding_IAccount, int>(delegate(CustomBinding_IAccount proxy)
            {
                proxy.Logout(deviceIds);
                return DebugInfo.Callback("IAccount.Logout",
                    (int)1);
            });
        }

        public string GetLoginUri(string upn, Uri returnUrl = null, SecretSerializerProtected tekey = null)
        {
            return callService<CustomBinding_IAccount, string>(proxy =>
            {
                return DebugInfo.Callback("IAccount.GetLoginUri",
                    proxy.GetLoginUri(upn, returnUrl?.AbsoluteUri, tekey?.Secret?.Copy().Unprotect().ToArray()));
            });
        }

        /// <summary>
        /// Obtain full details about the subject the current ssession is issued to.
        /// </summary>
        /// <returns>The user's full details</returns>
        public UserBriefDetails GetUserDetails()
        {
            return callService<CustomBinding_IAccount, UserBriefDetails>(delegate(CustomBinding_IAccount proxy)
            {
                UserBriefDetails result = proxy.GetUserDetails();
                return DebugInfo.Callback("IAccount.GetUserDetails",
                    result);
            });
        }

        /// <summary>
        /// Get the URL for the specified service.
        /// </summary>
        /// <param name="serviceType">Type of the service requested.</param>
        /// <param name="serviceParameters">Parameters for the requested service.</param>
        /// <returns>Requested service information.</returns>
        public ServiceInfo GetService(ServiceType serviceType, ServiceParameters serviceParameters)
        {
            return callService<CustomBinding_IAccount, ServiceInfo>(delegate(CustomBinding_IAccount proxy)
                {
                    ServiceInfo result = proxy.GetService(serviceType, serviceParameters, null);
                    return DebugInfo.Callback("IAccount.GetService",
                        result);
                });
        }

        public ServiceInfo GetServiceVia(ServiceType serviceType, ServiceParameters serviceParameters, string via)
        {
            return callService<CustomBinding_IAccount, ServiceInfo>(delegate(CustomBinding_IAccount proxy)
                {
                    ServiceInfo result = proxy.GetService(serviceType, serviceParameters, via);
                    return DebugInfo.Callback("IAccount.GetServiceVia",
                        result);
                });
        }

        public SynchronisationUpdate Synchronize(SynchronisationVersion previousVersion, string[] activePolicyIds)
        {
            return callService<CustomBinding_IAccount, SynchronisationUpdate>(delegate(CustomBinding_IAccount proxy)
                {
                    SynchronisationUpdate result = proxy.Synchronize(previousVersion, activePolicyIds);
                    // A retry period of 0 from the server is replaced by 3600 seconds (one hour).
                    if (result.RetryPeriodSec == 0)
					{
					    result.RetryPeriodSec = 3600;
					}
                    // Only the first policy of type "DEMPolicy" is examined; a null NewPolicies
                    // array makes this null.
                    EncodedPolicy policy = result.NewPolicies?.FirstOrDefault(x => x.PolicyType == "DEMPolicy");
                    if (policy != null)
                    {
                        var demp = CommonData.ClientPolicies.Policy.Deserialize<DEMPolicy>(policy.Data);
                        if (demp != null && String.IsNullOrEmpty(demp.ClientType))
                        {
                            // When the DEM policy has no client type, the type from
                            // AuthServerProfile is written in and the policy is re-serialised into
                            // the returned result.
                            demp.ClientType = AuthServerProfile.ClientType.ToString();
                            policy.Data = demp.Serialize();
                        }
                    }
                    return DebugInfo.Callback("IAccount.Synchronize",
                        result);
                });
        }

        public UserAccountInfo[] CanBeProxyOf()
        {
            return callService<CustomBinding_IAccount, UserAccountInfo[]>(delegate(CustomBinding_IAccount proxy)
                {
                    UserAccountInfo[] result = proxy.CanBeProxyOf();
                    return DebugInfo.Callback("IAccount.CanBeProxyOf",
                        result);
                });
        }

        public void ChangePassword(SecretSerializerProtected oldPassword, SecretSerializerProtected newPassword)
        {
            callService<CustomBinding_IAccount, int>(delegate(CustomBinding_IAccount proxy)
            {
                // Both passwords are converted to plain strings inside the callback, while
                // callService's XML context is active.
                proxy.ChangePassword(SecretSerializerXmlContext.ToUnprotectedString(oldPassword.Secret),
                    SecretSerializerXmlContext.ToUnprotectedString(newPassword.Secret), null);

                return DebugInfo.Callback("IAccount.ChangePassword",
                    (int)1);
            });
        }

        public UserAccessSettings GetUserAccessSettings()
        {
            return callService<CustomBinding_IAccount, UserAccessSettings>(delegate(CustomBinding_IAccount proxy)
            {
                UserAccessSettings result = proxy.GetUserAccessSettings();
                return DebugInfo.Callback("IAccount.GetUserAccessSettings",
                    result);
            });
        }

        public void SetUserAccessSettings(UserAccessSettings settings)
        {
            callService<CustomBinding_IAccount, int>(delegate(CustomBinding_IAccount proxy)
                {
                    proxy.SetUserAccessSettings(settings);
                    return DebugInfo.Callback("IAccount.SetUserAccessSettings",
                        (int)0);
                });
        }

        public string GetToken(TokenRequest request)
        {
            return callService<CustomBinding_IAccount, string>(delegate(CustomBinding_IAccount proxy)
                {
                    return DebugInfo.Callback("IAccount.GetToken",
                        proxy.GetToken(request, null));
                });
        }

        public string ExchangeSamlAssertion(byte[] samlAssertion, TokenRequest request)
        {
            // External XML resolution is disabled before the assertion is parsed; malformed input
            // makes Load throw an XmlException.
            var xdSaml = new XmlDocument();
            xdSaml.XmlResolver = null;

            xdSaml.Load(new MemoryStream(samlAssertion, false));

            // The root element must be named Assertion and sit in a namespace starting with
            // "urn:oasis:names:tc:SAML"; otherwise the method throws before any network call.
            if (xdSaml.DocumentElement?.LocalName != "Assertion" ||
                !xdSaml.DocumentElement.NamespaceURI.StartsWith("urn:oasis:names:tc:SAML"))
            {
                throw new ArgumentOutOfRangeException("samlAssertion", "Invalid SAML assertion specified");
            }

            // Passing the assertion makes callService build the security header from it instead of
            // from the username and password.
            return callService<CustomBinding_ITokenExchange, string>(delegate(CustomBinding_ITokenExchange proxy)
            {
                return DebugInfo.Callback("IAccount.GetToken",
                    proxy.GetToken(request, null));
            }, samlAssertion);
        }

        public string GetTokenVia(TokenRequest request, string via)
        {
            return callService<CustomBinding_IAccount, string>(delegate(CustomBinding_IAccount proxy)
                {
                    return DebugInfo.Callback("IAccount.GetTokenVia",
                        proxy.GetToken(request, via));
                });
        }

        public byte[] GetTicket(string nonce, string serviceName, string returnUrl)
        {
            return callService<CustomBinding_IAccount, byte[]>(delegate(CustomBinding_IAccount proxy)
                    {
                    // Passes null for via; GetTicketVia supplies it.
                    return DebugInfo.Callback("IAccount.GetTicket",
                        proxy.GetTicket(nonce, serviceName, returnUrl, null));
                });
        }

        public byte[] GetTicketVia(string nonce, string serviceName, string returnUrl, string via)
        {
            return callService<CustomBinding_IAccount, byte[]>(delegate(CustomBinding_IAccount proxy)
            {
                return DebugInfo.Callback("IAccount.GetTicket",
                    proxy.GetTicket(nonce, serviceName, returnUrl, via));
            });
        }

        public TokenInfo VerifyToken(string token)
        {
            return callService<CustomBinding_IAccount, TokenInfo>(delegate(CustomBinding_IAccount proxy)
                {
                return DebugInfo.Callback("IAccount.VerifyToken",
                    proxy.VerifyToken(token));
                });
        }

        public SiteInformation Registration_GetSiteInformation()
        {
            return callService<CustomBinding_IAccountRegistration, SiteInformation>(delegate(CustomBinding_IAccountRegistration proxy)
            {
                SiteInformation result = proxy.GetSiteInformation();
                return DebugInfo.Callback("IAccountRegistration.GetSiteInformation",
                    result);
            });
        }

        public AccountUpdateResult Registration_CreateAccount(UserRegistrationInfo userAccountInfo, SecurityQuestion[] securityQuestions, string password, string invitation, CaptchaInput captchaInput, bool termsAccepted)
        {
            return callService<CustomBinding_IAccountRegistration, AccountUpdateResult>(delegate(CustomBinding_IAccountRegistration proxy)
            {
                // The plain string password is wrapped with Secret.FromString and then converted
                // back to an unprotected string for the request.
                AccountUpdateResult result = proxy.CreateAccount(userAccountInfo, securityQuestions, SecretSerializerXmlContext.ToUnprotectedString(Secret.FromString(password)), invitation,
                    captchaInput, termsAccepted);
                return DebugInfo.Callback("IAccountRegistration.CreateAccount",
                    result);
            });
        }

        public PasswordPolicyInfo Registration_GetPasswordPolicy(Guid? organizationId)
        {
            return callService<CustomBinding_IAccountRegistration, PasswordPolicyInfo>(delegate(CustomBinding_IAccountRegistration proxy)
            {
                PasswordPolicyInfo result = proxy.GetPasswordPolicy(organizationId);
                return DebugInfo.Callback("IAccountRegistration.GetPasswordPolicy",
                    result);
            });
        }

        public InvitationDetails Registration_GetInvitationDetails(string invitation)
        {
            return callService<CustomBinding_IAccountRegistration, InvitationDetails>(delegate(CustomBinding_IAccountRegistration proxy)
            {
                InvitationDetails result = proxy.GetInvitationDetails(invitation);
                return DebugInfo.Callback("IAccountRegistration.GetInvitationDetails",
                    result);
            });
        }

        public AdditionalInformationRequired Registration_GetAdditionalInfoRequirements(string email, string countryCode = null)
        {
            return callService<CustomBinding_IAccountRegistration, AdditionalInformationRequired>(delegate(CustomBinding_IAccountRegistration proxy)
            {
                AdditionalInformationRequired result = proxy.GetAdditionalInfoRequirements(email, countryCode);
                return DebugInfo.Callback("IAccountRegistration.GetAdditionalInfoRequirements",
                    result);
            });
        }

        public CaptchaInfo Registration_GenerateCaptcha(string email, int width, int height, bool bmpFormat)
        {
            return callService<CustomBinding_IAccountRegistration, CaptchaInfo>(delegate(CustomBinding_IAccountRegistration proxy)
            {
                CaptchaInfo result = proxy.GenerateCaptcha(email, width, height, bmpFormat);
                return DebugInfo.Callback("IAccountRegistration.GenerateCaptcha",
                    result);
            });
        }

        public AccountUpdateResult Registration_ResetPassword(string email, CaptchaInput captchaInfo)
        {
            return callService<CustomBinding_IAccountRegistration, AccountUpdateResult>(delegate(CustomBinding_IAccountRegistration proxy)
            {
                AccountUpdateResult result = proxy.ResetPassword(email, captchaInfo);
                return DebugInfo.Callback("IAccountRegistration.ResetPassword",
                    result);
            });
        }

        public void Registration_Activate(string activationCode, ActivationParameters optParams)
        {
            callService<CustomBinding_IAccountRegistration, int>(delegate(CustomBinding_IAccountRegistration proxy)
            {
                proxy.Activate(activationCode, optParams);
                return DebugInfo.Callback("IAccountRegistration.Activate",
                    (int)0);
            });
        }

        public ActivationInfo Registration_GetActivationInfo(string activationCode)
        {
            return callService<CustomBinding_IAccountRegistration, ActivationInfo>(delegate(CustomBinding_IAccountRegistration proxy)
            {
                ActivationInfo result = proxy.GetActivationInfo(activationCode);
                return DebugInfo.Callback("IAccountRegistration.GetActivationInfo",
                    result);
            });
        }

        /// <summary>
        /// Compose new message.
        /// </summary>
        /// <returns>Web Access link to compose a new message, should a user wish to reply.</returns>
        public string GetWebReplyUrl()
        {
            // Filled inside the callback from the security header that callService set, so it
            // holds the name actually used for the call.
            string username = null;
            MediaReplyInfo result = callService<CustomBinding_IAccount, MediaReplyInfo>(delegate(CustomBinding_IAccount proxy)
                {
                    username = proxy.SecurityHeader.UsernameToken.UserName;
                    MediaReplyInfo result2 = proxy.GetWebReplyInfo();
                    return DebugInfo.Callback("IAccount.GetWebReplyInfo",
                        result2);
                });

            // Reply composing counts as disabled when the server returns no reply info or no web
            // access URL.
            if (result == null || result.WebAccessServiceUrl == null)
            {
                throw CreateFriendlyException("Message composing is disabled.");
            }

            string serverUrl = result.WebAccessServiceUrl;

            if (_server != null && _server.IndexOf('|') != -1)
            {
                serverUrl += _server.Substring(_server.IndexOf('|'));
            }

            // A second connection authenticates with the reply token as its password; if the
            // captured username is empty, its constructor tries to derive one from the token.
            using (ServiceConnection rbpsc = new ServiceConnection(serverUrl, username, Secret.FromString(result.ReplyToken)))
            {
                // Because ReplyService is used, callService builds no hash key for the XML context
                // and marks the security header as not MustUnderstand.
                string wbUri = rbpsc.callService<ReplyService, string>(delegate(ReplyService proxy)
                    {
                        return proxy.GetComposeNewUrl(result.UserId);
                    });

                var wbUriObject = new Uri(wbUri);
                // Only an absolute https URI is returned to the caller.
                if ((!wbUriObject.IsAbsoluteUri) || (wbUriObject.Scheme != Uri.UriSchemeHttps))
                {
                    throw CreateFriendlyException("Cannot compose a new message.");
                }

                return wbUri;
            }
        }

        /// <summary>
        /// This method is not used by new code and is retained for backward compatibility
        /// with legacy code.
        /// </summary>
        public string GetWebReplyUrl(string medialabel, MediaAccessInfo info, byte[] originalMessageBody)
        {
            // Keeps the To and Cc headers by passing replyAll = true.
            return GetWebReplyUrl(medialabel, info, originalMessageBody, true);
        }

        /// <summary>
        /// Reply to a message.
        /// </summary>
        /// <param name="info">The previous MediaAccessInfo</param>
        /// <param name="originalMessageBody">body to pass on sans email content</param>
        /// <param name="replyAll">Is the reply to all or specific recipients</param>
        /// <returns>Web Access link to compose a reply.</returns>
        public string GetWebReplyUrl(string medialabel, MediaAccessInfo info, byte[] originalMessageBody, bool replyAll)
        {
            // Becomes true when a NoPrint or SDesktop restriction has a null value or any value
            // other than "0", and stays true once set. For example, "0" leaves it unchanged and
            // "1" sets it.
            bool stripMessage = false;

            if (info.RestrictionList != null)
            {
                foreach (Restriction restriction in info.RestrictionList)
                {
                    switch (restriction.Id)
                    {
                        case "NoPrint":
                            if (restriction.Value != null)
                            {
                                stripMessage |= (restriction.Value != "0");
                            }
                            else
                            {
                                stripMessage = true;
                            }
                            break;

                        case "SDesktop":
                            if (restriction.Value != null)
                            {
                                stripMessage |= (restriction.Value != "0");
                            }
                            else
                            {
                                stripMessage = true;
                            }
                            break;
                    }
                }
            }

            if (stripMessage && originalMessageBody != null)
            {
                // Applied before the To/Cc stripping below, so both steps can act on the same
                // body.
                originalMessageBody = MimeStripper.StripMessageBody(originalMessageBody);
            }

            // For a reply to chosen recipients, headers are filtered by the predicate, which is
            // false only for To and Cc, compared ignoring case.
            if ((originalMessageBody != null) && !replyAll)
            {
                using (MemoryStream origBody = new MemoryStream(originalMessageBody))
                {
                    using (MemoryStream strippedBody = new MemoryStream())
                    {
                        MimeStripper.Strip(origBody, strippedBody,
                            delegate(string hdr, byte[] value)
                            {
                                return (!hdr.Equals("To", StringComparison.OrdinalIgnoreCase) &&
                                       !hdr.Equals("Cc", StringComparison.OrdinalIgnoreCase));
                            },
                            false
                        );

                        originalMessageBody = strippedBody.ToArray();
                    }
                }
            }
            
            // Creator fields are null when CreatorInfo is null, for example after normalize
            // removed an entry with an empty UPN.
            OriginalMessageInfo originalMessageInfo = new OriginalMessageInfo
            {
                ClassificationDisplayName = info.ClassificationDisplayName,
                CreatorEmail = info.CreatorInfo == null ? null : info.CreatorInfo.EmailAddress,
                CreatorDisplayName = info.CreatorInfo == null ? null : info.CreatorInfo.DisplayName,
                CreatorUpn = info.CreatorInfo == null ? null : info.CreatorInfo.UserPrincipalName,
                Description = info.Description,
                MediaId = info.Id,
                MessageBody = originalMessageBody,
                Sensitivity = info.Sensitivity,
                ToUserId = info.UserInfo.UserId,
                MediaLabel = medialabel
            };

            // Reuses the reply info already in the media access info unless it is missing or its
            // UTC expiry has passed, and fetches fresh info only in that case.
            MediaReplyInfo result = info.ReplyInfo;
            if (result == null || result.ExpirationUtc < DateTime.UtcNow)
            {
                result = callService<CustomBinding_IAccount, MediaReplyInfo>(delegate(CustomBinding_IAccount proxy)
                {
                    MediaReplyInfo result2 = proxy.GetWebReplyInfo();
                    return DebugInfo.Callback("IAccount.GetWebReplyInfo",
                        result2);
                });
            }

            if (result == null || result.WebAccessServiceUrl == null)
            {
                throw CreateFriendlyException("Cannot reply to this message.");
            }

            string serverUrl = result.WebAccessServiceUrl;

            // Same '|' suffix rule as in the compose-new variant.
            if (_server != null && _server.IndexOf('|') != -1)
            {
                serverUrl += _server.Substring(_server.IndexOf('|'));
            }

            // This connection authenticates as the recipient named in the media access info, using
            // the reply token.
            using (ServiceConnection rbpsc = new ServiceConnection(serverUrl, info.UserInfo.UserPrincipalName, Secret.FromString(result.ReplyToken)))
            {
                string wbUri = rbpsc.callService<ReplyService, string>(delegate(ReplyService proxy)
                    {
                        return proxy.GetWebReplyUrl(originalMessageInfo);
                    });

                // As with composing, anything but an absolute https URI is rejected with a
                // UI-friendly message.
                var wbUriObject = new Uri(wbUri);
                if ((!wbUriObject.IsAbsoluteUri) || (wbUriObject.Scheme != Uri.UriSchemeHttps))
                {
                    throw CreateFriendlyException("Cannot reply to this message.");
                }

                return wbUri;
            }
        }

        public SubordinateAccountSearchResult SubordinateAccountSearch(byte[] filter = null, int? top = null, int? skip = null)
        {
            return callService<CustomBinding_IPartner, SubordinateAccountSearchResult>(delegate (CustomBinding_IPartner proxy)
            {
                // Optional filter, top and skip values are passed to the partner service as given,
                // including nulls.
                SubordinateAccountSearchResult result = proxy.SubordinateAccountSearch(filter, top, skip);
                return DebugInfo.Callback("IPartner.SubordinateAccountSearch",
                    result);
            });
        }

        /// <summary>
        /// Get the (model of the machine) Obrabex or non Obrabex SDX Server AuthServer belongs to.
        /// </summary>
        public AuthServerProfile AuthServerProfile
        {
            get
            {
                // Reads the static current profile, so every instance returns the same object.
                return AuthServerProfile.Current;
            }
        }

        /// <summary>
        /// The UIFriendly flag in Data is what lets TranslateException keep this message instead of
        /// the generic internal-error text.
        /// </summary>
        internal static InvalidOperationException CreateFriendlyException(string message)
        {
            return new InvalidOperationException(message)
            {
                Data =
                {
                    { "UIFriendly", true }
                }
            };
        }

        /// <summary>
        /// The proxy type must be a SOAP client proxy with a parameterless constructor; callService
        /// also casts it to ISwitchHeaders.
        /// </summary>
        delegate T callback<I, T>(I proxy)
            where I : SoapHttpClientProtocol, new();

        /// <summary>
        /// Call web method
        /// </summary>

        private T callService<I, T>(callback<I,T> callback, byte[] samlAssertion = null)
            where I : SoapHttpClientProtocol, new()
        {
            // Checked before the quarantine, so a disposed instance always reports
            // ObjectDisposedException.
            throwIfDisposed();

            if (s_quarantine != null)
            {
                // Rethrows the stored quarantine exception object unchanged for every call once it
                // is set.
                throw s_quarantine;
            }

            // Runs on every call and is outside the try block, so its exceptions reach the caller
            // without translation.
            InitializeCrypto();

            if (_currentConnection == null)
            {
                _currentConnection = new ServiceConnectionInternal(_server, _timeout);
            }

            I proxy = null;
            Stopwatch sw = Stopwatch.StartNew();
            LastCallInformation lastCallInformation = new LastCallInformation();
            lastCallInformation.StartedTime = DateTime.UtcNow;
            string signature = null;
            byte[] roundTo16 = null;
            Guid requestId = Guid.Empty;

            try
            {
                // Proxy creation or lookup failures go through the catch below; proxy then stays
                // null for updateLastCall.
                proxy = _currentConnection.GetObject<I>();

                using (var sha = CryptoFactory.CreateSHA256())
                {
                    // Every proxy type used here must implement ISwitchHeaders; otherwise the cast
                    // throws and that exception is rethrown as is.
                    ISwitchHeaders proxy2 = (ISwitchHeaders)proxy;

                    roundTo16 = new byte[16];

                    // The 16 random bytes serve twice, as the request id Guid and as the first
                    // input to the SHA-256 hash.
                    CryptoFactory.Random.GetBytes(roundTo16);

                    requestId = new Guid(roundTo16);

                    // Hashing continues with the cookie below, so the digest covers both the
                    // request id and the cookie.
                    sha.TransformBlock(roundTo16, 0, roundTo16.Length, roundTo16, 0);

                    // Overriden cookie and language must be signed as well, lest the client be compromised
                    // and misbehave.
                    // The only legitimate source of these is C# toolkit user.
                    if (_cookieOverride != null)
                    {
                        // The overrides are applied before TransformFinalBlock, so the digest
                        // covers the cookie value that is actually sent.
                        proxy2.ClientVersionHeader.Info.Cookie = _cookieOverride;
                    }

                    if (_languageOverride != null)
                    {
                        proxy2.ClientVersionHeader.Info.Language = _languageOverride;
                    }

                    // A null cookie is hashed as the empty string.
                    byte[] cookie = Encoding.UTF8.GetBytes(proxy2.ClientVersionHeader.Info.Cookie ?? String.Empty);
                    sha.TransformFinalBlock(cookie, 0, cookie.Length);

                    // With ExtraProtection on and any service except ReplyService, the protected
                    // digest keys the context; otherwise the key is null. The callback runs inside
                    // this using block, so the request is serialised and sent while the context is
                    // active.
                    using (new SecretSerializerXmlContext(
                        ExtraProtection && typeof(I) != typeof(ReplyService) ? Secret.FromByteArray(sha.Hash).Protect() : null, true))
                    {
                        // A SAML assertion, when given, replaces the username and password header
                        // entirely.
                        proxy2.SecurityHeader = samlAssertion == null ? new SecurityHeader(_username ?? "anonymous@user", _password) : new SecurityHeader(samlAssertion);

                        if (typeof(I) == typeof(ReplyService)) // web reader does not require a session.
                        {
                            proxy2.SecurityHeader.MustUnderstand = false;
                        }

                        if (_ipOverride != null)
                        {
                            proxy2.ClientVersionHeader.Info.IP = _ipOverride;
                        }
                        // Set on every call from the current TimeZoneOffset, truncated to whole
                        // seconds.
                        proxy2.ClientVersionHeader.Info.TimeZoneOffset = (int)_tz.TotalSeconds;

                        if (SecretSerializerXmlContext.InContext)
                        {
                            // The cookie carries the same Guid that seeded the hash, in the form
                            // "RequestId=01/<guid>".
                            string requestIdText = requestId.ToString();

                            signature = "RequestId=01/" + requestIdText;

                            // A new container per call discards cookies left on the proxy by
                            // earlier calls.
                            proxy.CookieContainer = new CookieContainer();
                            proxy.CookieContainer.SetCookies(new Uri(proxy.Url), signature);
                        }
                        return callback(proxy);
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure is logged with its type and message before translation.
                DebugInfo.Log("Call exception: {0}:{1}", ex.GetType().Name, ex.Message);
                Exception tex = TranslateException(ex);
                if (ex == tex)
                {
                    // A bare throw keeps the original stack trace when TranslateException returned
                    // the same instance.
                    throw;
                }
                throw tex;
            }
            finally
            {
                // The signature string is zeroized when set; it stays null when the context was
                // not active.
                Secret.Zeroize(signature);
                requestId = Guid.Empty;

                // Runs even when the proxy was never obtained, passing null in that case.
                updateLastCall(sw, lastCallInformation, proxy);
            }
        }

        /// <summary>
        /// Completes the call record with the elapsed time and, when the proxy exposes a server
        /// info header, the server's UTC time; otherwise that time stays null.
        /// </summary>
        private void updateLastCall(Stopwatch sw, LastCallInformation lastCallInformation, SoapHttpClientProtocol usedProxy)
        {
            DateTime? utc = null;

            if (usedProxy != null)
            {
                ISwitchHeaders proxySH = usedProxy as ISwitchHeaders;
                if (proxySH != null && proxySH.ServerInfoHeader != null)
                {
                    utc = proxySH.ServerInfoHeader.ServerTimeUtc;
                }
            }

            lastCallInformation.Duration = sw.Elapsed;
            lastCallInformation.ServerTimeUtc = utc;
            // Overwrites the previous record, so only the last call is kept.
            this._lastCall = lastCallInformation;

            DebugInfo.Log("Call duration: {0}", sw.Elapsed);
        }

        #region IDisposable Members
        /// <summary>
        /// Finalizer / destructor for this object
        /// </summary>
        ~ServiceConnection()
        {
            // Called from the finalizer with disposing = false, so managed members are left alone.
            Dispose(false);
        }

        public void Dispose()
        {
            // Suppresses finalization after an explicit dispose, so the cleanup runs only once.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Once true, callService throws ObjectDisposedException, and a repeated Dispose does
        /// nothing.
        /// </summary>
        private bool _disposed = false;

        /// <summary>
        /// Checks if this connection has been disposed.
        /// </summary>
		/// <exception cref="ObjectDisposedException">Thrown if the connection has been disposed.</exception>
        private void throwIfDisposed()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(this.GetType().ToString());
            }
        }

        /// <summary>
        /// Only an explicit Dispose releases the internal connection and the password copy; both
        /// fields are then set to null.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    if (_currentConnection != null)
                    {
                        _currentConnection.Dispose();
                        _currentConnection = null;
                    }

                    if (_password != null)
                    {
                        _password.Dispose();
                        _password = null;
                    }
                }
            }

            // Set on both paths, including the finalizer path.
            _disposed = true;
        }
        #endregion

        /// <summary>
        /// Set from the CSLib.ExtraProtection setting in the constructor; false makes callService
        /// pass a null key to the XML context.
        /// </summary>
        public bool ExtraProtection { get; set; }

        internal static void TraceProxy(string text)
        {
            DebugInfo.Log(text);
        }

        public LastCallInformation GetLastCallInformation()
        {
            // Null until the first callService on this instance has finished.
            return _lastCall;
        }

        /// <summary>
        /// Called before every service call. It loads crypto settings from the registry, may
        /// require the custom Secur32 TLS stack on Windows, and then narrows
        /// ServicePointManager.SecurityProtocol using registry and protocol-enable checks.
        /// </summary>
        public static void InitializeCrypto()
        {
            Common.Crypto.CryptoFactory.InitializeFromRegistry();

            var isSpecialTls = false;

            if (CryptoFactory.IsWindows)
            {
                // The app setting wins over the static property when it is present.
                if (_enforceTlsPolicies ?? EnforceTlsPolicies)
                {
                    // Initialize Secur32.Dll as soon as possible so that it does not
                    // interfere with Host service
                    var enforce = 1;

                    try
                    {
                        // On success, isSpecialTls stops the SSL3-to-TLS 1.2 substitution below.
                        TlsCryptoConfig.RefreshSecur32();
                        isSpecialTls = true;
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine("CSLib: Failed to initialize Secur32.dll. Error: " + ex.Message);

                        // A missing key yields null and a missing value yields the default 1, so
                        // enforcement stays on unless the registry value is explicitly 0.
                        enforce = (int)(Registry.GetValue((CryptoFactory.IsMono || IntPtr.Size == 4 ? @"HKEY_LOCAL_MACHINE\Software" : @"HKEY_LOCAL_MACHINE\Software\Wow6432Node") +
                            @"\Obrabex\Schannel", "Enforce", 1) ?? 1);

                        // With enforcement on, a failed Secur32 load stops the call with a
                        // UI-friendly message; with 0 the call continues on the default stack.
                        if (enforce != 0)
                        {
                            throw CreateFriendlyException("SECUR32.DLL is missing in the application directory. Please reinstall the application and try again.");
                        }
                    }
                }
            }

            if (!isSpecialTls)
            {
                // Replaces the whole protocol set with TLS 1.2 only when SSL 3 is allowed and TLS
                // 1.2 is not. For example, Ssl3|Tls becomes Tls12.
                if (ServicePointManager.SecurityProtocol.HasFlag(SecurityProtocolType.Ssl3) &&
                    !ServicePointManager.SecurityProtocol.HasFlag(SecurityProtocolType.Tls12))
                {
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                }
            }

            try
            {
                var spt = ServicePointManager.SecurityProtocol;

                // The registry path here is chosen from the pointer size alone, unlike the Mono or
                // 32-bit test used for the Enforce value above.
                var mode = (int?)Registry.GetValue(Marshal.SizeOf(typeof(IntPtr)) > 4 ? @"HKEY_LOCAL_MACHINE\Software\Wow6432Node\Obrabex\Schannel" : @"HKEY_LOCAL_MACHINE\Software\Obrabex\Schannel",
                        "mode", null);

                // Any mode value resets the set to TLS 1.2, and modes 0 and 2 also allow TLS 1.1.
                // A missing value keeps the current set, and mode 1 gives TLS 1.2 only.
                if (mode != null)
                {
                    spt = SecurityProtocolType.Tls12;
                    if (mode == 0 || mode == 2) // FIPS or Secur32.DLL is loaded.
                    {
                        spt |= SecurityProtocolType.Tls11;
                    }
                }

                // Assigned here already, so if the loop below throws, this set stays in effect.
                ServicePointManager.SecurityProtocol = spt;

                // remove bad protocols that were configured the Ssl3 way.
                var protocols = new[]
                {
                    new {Protocol = "SSL 3.0", Flag = SecurityProtocolType.Ssl3},
                    new {Protocol = "TLS 1.0", Flag = SecurityProtocolType.Tls},
                    new {Protocol = "TLS 1.1", Flag = SecurityProtocolType.Tls11},
                    new {Protocol = "TLS 1.2", Flag = SecurityProtocolType.Tls12},
                };

                // Removes each listed protocol whose IsProtocolEnabled result is false; any other
                // result leaves that flag as it is.
                for (var cp = 0; cp < protocols.Length; cp++)
                {
                    var protocol = protocols[cp];

                    if (TlsCryptoConfig.IsProtocolEnabled(protocol.Protocol, false) == false)
                    {
                        spt &= ~protocol.Flag;
                    }
                }

                ServicePointManager.SecurityProtocol = spt;
            }
            catch (Exception ex)
            {
                // Errors while adjusting protocols are only traced, and the call continues with
                // whatever set was last assigned.
                Trace.WriteLine("CSLib: Failed to adjust TLS  protocols. Error: " + ex.Message);
            }
        }
    }
}
