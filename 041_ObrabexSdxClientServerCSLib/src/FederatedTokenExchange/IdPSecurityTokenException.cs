using System;
using System.Runtime.Serialization;

namespace Obrabex.Sdx.ClientServer.CSLib.FederatedTokenExchange
{
    /// <summary>
    /// Indicates an error in processing for the federated security token.
    /// The type includes details info as to specifically what went wrong.
    /// </summary>
    [Serializable]
    public class IdPSecurityTokenException : SdxAdfsException
    {
        public IdPSecurityTokenException(SerializationInfo info, StreamingContext context) : this((FailureReason)info.GetInt32("reason"), info.GetString("message")) 
        {
        }

        /// <summary>
        /// Appends the reason to the message, so "Sign-in failed" with FailureReason.Unknown
        /// becomes "Sign-in failed (Unknown)".
        /// </summary>
        public IdPSecurityTokenException(FailureReason reason, string message, Exception inner) : base(reason, string.Format("{0} ({1})", message, reason), inner)
        {
        }

        public IdPSecurityTokenException(FailureReason reason, string message) : this(reason, message, null)
        {
        }

        /// <summary>
        /// Calls the base directly, so this message gets no reason suffix.
        /// </summary>
        public IdPSecurityTokenException(string message, Exception inner) : base(FailureReason.Unknown, message, inner)
        {
        }

    }
}
