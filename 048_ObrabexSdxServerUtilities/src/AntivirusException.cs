/*
 * Declares an exception type with the usual constructors, including one that wraps an inner
 * exception, so callers can catch this failure apart from other exceptions.
 */
using System;
using System.Runtime.Serialization;

namespace Obrabex.Sdx.Server.Utilities
{
    [Serializable]
    public class AntivirusException : Exception
    {
        public AntivirusException()
        {
        }

        public AntivirusException(string message)
            : base(message)
        {
        }

        public AntivirusException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Works with the Serializable attribute so the runtime can rebuild the exception from
        /// SerializationInfo; no extra fields are stored.
        /// </summary>
        protected AntivirusException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
