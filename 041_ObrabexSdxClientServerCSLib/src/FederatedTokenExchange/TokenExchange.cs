/*
 * Declares the pieces of federated token exchange: a failure-reason enum, the WS-Trust 1.3 fault
 * code names, and two contracts that issue a token as a string from a TokenRequest.
 * IObrabexTokenProvider is a plain interface. ITokenExchange is the WCF service contract for the
 * same call.
 */
namespace Obrabex.Sdx.ClientServer.CSLib.FederatedTokenExchange
{
    using System;
    using System.IdentityModel.Claims;
    using System.ServiceModel;
    using System.ServiceModel.Security;
    using System.ServiceModel.Security.Tokens;

    using Obrabex.Sdx.ClientServer.CSLib.cp.v1;

    /// <summary>
    /// Failure reasons.
    /// </summary>

    [Serializable]
    public enum FailureReason
    {
        /// <summary>
        /// Failure reason not known.
        /// </summary>
        Unknown,

        /// <summary>
        /// Connection failed.
        /// </summary>
        ConnectionFailed,

        /// <summary>
        /// Authentication error (eg SSL problems).
        /// </summary>
        AuthenticationError,

        /// <summary>
        /// User cancelled authentication.
        /// </summary>
        UserCancelled,
    }

    /// <summary>
    /// WsTrust 1.3
    /// </summary>
    internal static class WsTrust13Constants
    {
        /// <summary>
        /// These values are bare local names with no namespace prefix. To compare them with a
        /// received fault code, use only its local-name part.
        /// </summary>
        internal static class FaultCodeValues
        {
            public const string AuthenticationBadElements = "AuthenticationBadElements";

            public const string BadRequest = "BadRequest";

            public const string ExpiredData = "ExpiredData";

            public const string FailedAuthentication = "FailedAuthentication";

            public const string InvalidRequest = "InvalidRequest";

            public const string InvalidScope = "InvalidScope";

            public const string InvalidSecurityToken = "InvalidSecurityToken";

            public const string InvalidTimeRange = "InvalidTimeRange";

            public const string RenewNeeded = "RenewNeeded";

            public const string RequestFailed = "RequestFailed";

            public const string UnableToRenew = "UnableToRenew";
        }
    }

    /// <summary>
    /// Obrabex token provider.
    /// </summary>
    public interface IObrabexTokenProvider
    {
        /// <summary>
        /// Gets an Obrabex token.
        /// </summary>
        string GetToken(TokenRequest request);
    }

    /// <summary>
    /// The contract namespace sets the XML namespace of the SOAP messages. XmlSerializerFormat
    /// makes WCF serialize TokenRequest with XmlSerializer rather than DataContractSerializer, so
    /// its XML attributes decide the wire shape.
    /// </summary>
    [ServiceContract(Namespace = "http://sdx.obrabex.com/namespace/cp/1")]
    [XmlSerializerFormat]
    public interface ITokenExchange
    {
        /// <summary>
        /// The fault contract lets the service send a typed FaultException&lt;CPFaultDetails&gt;,
        /// which clients can catch and read for details.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CPFaultDetails))]
        string GetToken(TokenRequest request);
    }
}
