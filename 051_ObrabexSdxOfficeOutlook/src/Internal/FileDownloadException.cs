/*
 * Declares a sealed internal exception, derived from ApplicationException, that carries a message
 * and optionally wraps an inner exception.
 */
using System;

namespace Obrabex.Sdx.Office.Outlook.Internal
{
    internal sealed class FileDownloadException : ApplicationException
    {
        /// <summary>
        /// Chains to the two-argument constructor, passing null as the inner exception.
        /// </summary>
        public FileDownloadException(string message)
            : this(message, null) { }

        public FileDownloadException(string message, Exception inner)
            : base(message, inner) { }
    }
}
