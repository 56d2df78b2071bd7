/*
 * Exception for a failed policy download; its message names only the server and the underlying
 * error is kept as the inner exception.
 */
using System;

namespace Obrabex.Sdx.ClientServer.CommonData.ClientPolicies
{
    [Serializable]
    public class ReferenceDownloadFailedException : Exception
    {
        public ReferenceDownloadFailedException() { }
        public ReferenceDownloadFailedException(string uri, Exception inner)
            : base($"Failed to download policy from {cleanUri(uri)}", inner)
        { }

        private static string cleanUri(string uri)
        {
            if (Uri.TryCreate(uri, UriKind.Absolute, out var parsedUri))
            {
                return parsedUri.GetLeftPart(UriPartial.Authority);
            }

            return "a remote server";
        }

        /// <summary>
        /// Used when the exception is deserialized.
        /// </summary>
        protected ReferenceDownloadFailedException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
