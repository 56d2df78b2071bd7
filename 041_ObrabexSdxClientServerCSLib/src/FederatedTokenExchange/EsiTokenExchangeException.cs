/*
 * Carries a FailureReason with token exchange errors; the message-only constructors chain down to
 * the reason-taking one with Unknown, which hands everything to the base class.
 */
using System;
using System.Runtime.Serialization;

namespace Obrabex.Sdx.ClientServer.CSLib.FederatedTokenExchange
{
    /// <summary>
    /// Indicates an error in processing for the federated token exchange.
    /// </summary>
    [Serializable]
    public class EsiTokenExchangeException : SdxAdfsException
    {
        /// <summary>
        /// Reads the "reason" and "message" entries that the base GetObjectData writes; the inner
        /// exception is not restored and is passed on as null.
        /// </summary>
        public EsiTokenExchangeException(SerializationInfo info, StreamingContext context) : this((FailureReason)info.GetInt32("reason"), info.GetString("message"), null)
        {
        }

        public EsiTokenExchangeException(FailureReason reason, string message, Exception inner) : base(reason, message, inner)
        {
        }

        public EsiTokenExchangeException(string message, Exception inner) : this(FailureReason.Unknown, message, inner)
        {
        }

        public EsiTokenExchangeException(string message) : this(message, null)
        {
        }
    }
}
