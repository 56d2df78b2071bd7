using System;
using System.IdentityModel.Protocols.WSTrust;
using System.IdentityModel.Tokens;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Security;
using System.Text.RegularExpressions;
using Obrabex.Common.Crypto;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;

namespace Obrabex.Sdx.ClientServer.CSLib.FederatedTokenExchange
{
    /// <summary>
    /// Provides an API for
    ///  * initializing a TokenProvider with the details needed to acquire a key and then use it to login to ESI
    ///  * acquiring an Obrabex token for use with ESI
    ///  
    /// The IESI service is told a url to the token service that will provide the security policy for logging into it.
    /// The STS provides a security token for use with ESI.
    /// </summary>
    class WifTokenProvider : ObrabexTokenProvider
    {
        /// <summary>
        /// Set only by the Kerberos constructor. When it is null, the Kerberos endpoint address
        /// carries no explicit identity.
        /// </summary>
        private readonly EndpointIdentity _spnIdentity;

        public WifTokenProvider(string esiServer, string wsTrustUri, string username, Secret password)
            : base(esiServer, wsTrustUri, username, password)
        {
        }

        /// <summary>
        /// constructor for use with Kerberos authentication
        /// </summary>
        /// <param name="esiServer"></param>
        /// <param name="wsTrustUri"></param>
        /// <param name="spnServer"></param>
        public WifTokenProvider(string esiServer, string wsTrustUri, string spnServer = null)
            : base(esiServer, wsTrustUri)
        {
            // A name with no '/' is treated as a bare host and given the "host/" service class, so
            // "sts.example" becomes "host/sts.example". A name that already has a '/' is used as
            // given, without trimming.
            if (!string.IsNullOrEmpty(spnServer) && spnServer.Split('/').Count() == 1)
            {
                spnServer = string.Format("host/{0}", spnServer.Trim());
            }

            _spnIdentity = string.IsNullOrEmpty(spnServer) ? null : EndpointIdentity.CreateSpnIdentity(spnServer);
        }

        /// <summary>
        /// Gets the token from ESI. (the detection of ESI chalenge is in the ObrabexTokenProvider)
        /// </summary>
        /// <returns>A base64 encoded STS token</returns>
        protected override string GetTokenCore()
        {
            // This takes two hops: the identity provider proves the user, then that token is
            // traded for the Obrabex token.
            var token = GetIdPToken();
            return GetObrabexToken(token);
        }

        /// <summary>
        /// Fetch an Obrabex Token Exchange using an identity provider token
        /// </summary>
        /// <param name="token">SecurityToken from Idp</param>
        /// <returns>Obrabex Switch token</returns>
        private string GetObrabexToken(SecurityToken token)
        {
            // The binding comes from the named endpoint in the application configuration, so that
            // entry must exist there.
            using (var cf = new ChannelFactory<ITokenExchange>(@"WS2007FederationHttpBinding_ITokenExchange", new EndpointAddress(TokenExchangeUrl)))
            {                
                // No interactive credential prompt may appear; the issued token is the only
                // credential.
                cf.Credentials.SupportInteractive = false;
                // Stays null if channel creation throws. CloseChannelGracefully accepts null.
                ICommunicationObject channel = null;
                
                try
                {
                    var chan = cf.CreateChannelWithIssuedToken(token);
                    channel = (ICommunicationObject)chan;                                        
                    var result = chan.GetToken(new TokenRequest());
                    return result;
                }
                catch (TimeoutException toe)
                {
                    // Timeouts and unreachable endpoints are reported as ConnectionFailed. Every
                    // other exception becomes Unknown.
                    throw new EsiTokenExchangeException(FailureReason.ConnectionFailed, "CP-SVC: Failure calling CP service", toe);
                }
                catch (EndpointNotFoundException enfe)
                {
                    throw new EsiTokenExchangeException(FailureReason.ConnectionFailed, "CP-SVC: Failure calling CP service", enfe);
                }
                catch (Exception e)
                {
                    throw new EsiTokenExchangeException(FailureReason.Unknown, "CP-SVC: Failure calling CP service", e);
                }
                finally
                {
                    // IMPORTANT: dispose channel to prevent app pool crash (character count mismatch exception). 
                    CloseChannelGracefully(channel);
                }
            }
        }

        /// <summary>
        /// Asks the identity provider for an ESI token over WS-Trust 1.3. It uses username and
        /// password when Password is set, and Kerberos otherwise.
        /// </summary>
        private SecurityToken GetIdPToken()
        {
            // Both bindings depend on the same test, so exactly one of them is non-null. The
            // Kerberos address carries the optional SPN identity.
            var uBind = Password != null ? WSTrust13Bindings.UsernameMixed : null;
            var kBind = Password == null ? WSTrust13Bindings.KerberosMixed : null;
            var epAddress = uBind != null
                ? new EndpointAddress(new Uri(UsernameAuthUrl))
                : new EndpointAddress(new Uri(KerberosAuthUrl), _spnIdentity);

            using (var factory = new WSTrustChannelFactory(uBind ?? kBind, epAddress))
            {
                WSTrustChannel channel = null;
                try
                {
                    factory.TrustVersion = TrustVersion.WSTrust13;
                    if (uBind != null)
                    {
                        factory.Credentials.UserName.UserName = Username;
                        factory.Credentials.UserName.Password = Password.Unprotect().ToUnprotectedString();
                    }
                    
                    // A bearer token carries no proof key. AppliesTo scopes the token to the ESI
                    // service.
                    var request = new RequestSecurityToken
                    {
                        RequestType = RequestTypes.Issue,
                        AppliesTo = new EndpointReference(EsiUri),
                        KeyType = KeyTypes.Bearer
                    };

                    // Get the token
                    channel = (WSTrustChannel)factory.CreateChannel();
                    return channel.Issue(request);
                }
                catch (Exception e)
                {
                    string faultMessage = null;
                    // The fault may arrive directly or wrapped one level deep, so both places are
                    // checked.
                    FaultException faultException = e as FaultException ?? e.InnerException as FaultException;
                    if (faultException != null &&
                        faultException.Code != null && faultException.Code.SubCode != null &&
                        !string.IsNullOrEmpty(faultException.Code.SubCode.Name))
                    {
                        // The prefix is "Failed authentication.". It is followed by fixed text for
                        // that subcode, or by the fault's own message for any other subcode.
                        faultMessage = faultToSentenceCase("FailedAuthentication");
                        faultMessage += faultException.Code.SubCode.Name == "FailedAuthentication"
                            ? "The supplied credential is invalid."
                            : faultException.Message;
                    }

                    FailureReason failureReason = exceptionToReason(e);
                    // Without a usable fault subcode, the message is a reason prefix plus the
                    // exception text, for example "Unable to connect to Identity Provider. " +
                    // e.Message.
                    if (faultMessage == null)
                    {
                        if (failureReason == FailureReason.ConnectionFailed)
                        {
                            faultMessage = "Unable to connect to Identity Provider. ";
                        }

                        if (failureReason == FailureReason.AuthenticationError)
                        {
                            faultMessage = faultToSentenceCase("FailedAuthentication") + " ";
                        }

                        faultMessage += e.Message;
                    }

                    // Unknown failures use the constructor without a reason. In both cases the
                    // fault, when present, becomes the inner exception instead of the outer one.
                    if (failureReason == FailureReason.Unknown)
                    {
                        throw new IdPSecurityTokenException(faultMessage, faultException ?? e);
                    }

                    throw new IdPSecurityTokenException(failureReason, faultMessage, faultException ?? e);
                }
                finally
                {
                    // this is supposed to be executed always to ensure we Zeroize data in the password buffer.
                    Obrabex.Common.Crypto.Secret.Zeroize(factory.Credentials.UserName.Password);

                    // IMPORTANT: dispose channel to prevent app pool crash (character count mismatch exception). 
                    CloseChannelGracefully(channel);
                }
            }
        }

        /// <summary>
        /// Turns a PascalCase code into a sentence. Each lower-upper letter pair gets a space and
        /// the upper letter is lowered, then a period is appended. For example,
        /// "FailedAuthentication" gives "Failed authentication.". Null or empty input gives an
        /// empty string.
        /// </summary>
        private static string faultToSentenceCase(string fc)
        {
            if (!string.IsNullOrEmpty(fc))
            {
                return Regex.Replace(fc,
                    "[a-z][A-Z]",
                    m => m.Value[0] + " " + char.ToLower(m.Value[1]))
                    + ".";
            }

            return string.Empty;
        }

        /// <summary>
        /// Type checks run before the fault-code check, so a TimeoutException is ConnectionFailed
        /// whatever it wraps.
        /// </summary>
        private static FailureReason exceptionToReason(Exception ex)
        {
            if (ex is EndpointNotFoundException || ex is TimeoutException)
            {
                return FailureReason.ConnectionFailed;
            }
            if (ex is SecurityTokenException || ex is ServerTooBusyException)
            {
                return FailureReason.AuthenticationError;
            }

            FaultException faultException = ex as FaultException ?? ex.InnerException as FaultException;
            if (faultException != null &&
                faultException.Code != null && faultException.Code.SubCode != null &&
                faultException.Code.SubCode.Name == "FailedAuthentication")
            {
                return FailureReason.AuthenticationError;
            }

            return FailureReason.Unknown;
        }

        /// <summary>
        /// State is read again after Close, so a channel that is Faulted gets aborted instead.
        /// </summary>
        private static void CloseChannelGracefully(ICommunicationObject channel)
        {
            if (channel != null)
            {
                if (channel.State == CommunicationState.Opened)
                {
                    channel.Close();
                }

                // abort if channel was faulted
                if (channel.State == CommunicationState.Faulted)
                {
                    channel.Abort();
                }
            }
        }
    }
}
