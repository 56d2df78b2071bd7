using System;
using System.Runtime.Serialization;

namespace Obrabex.Sdx.ClientServer.CSLib.FederatedTokenExchange
{
    /// <summary>
    /// Indicates an error in processing for the federated token exchange.
    /// Reason property includes details info as to specifically what went wrong.
    /// This exception contains particular information about certain 'known' errors
    /// such that appropriate information can be returned to provisioning and user (if required)
    /// </summary>
    [Serializable]
    public class SdxAdfsException : Exception
    {
        /// <summary>
        /// Rebuilds the exception from the two keys written by GetObjectData, so the key names and
        /// the integer form of the reason must stay in step with it.
        /// </summary>
        public SdxAdfsException(SerializationInfo info, StreamingContext context) : this((FailureReason)info.GetInt32("reason"), info.GetString("message"))
        {
        }

        public SdxAdfsException(FailureReason reason, string message, Exception inner) : base(message, inner)
        {
            Reason = reason;
        }

        public SdxAdfsException(FailureReason reason, string message) : this(reason, message, null)
        {
        }

        public SdxAdfsException(string message) : this(FailureReason.Unknown, message, null)
        {
        }

        public FailureReason Reason { get; private set; }


        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("message", Message);
            // The reason is stored as its integer value and cast back to FailureReason when
            // loaded.
            info.AddValue("reason", (int)Reason);
        }
    }
}
