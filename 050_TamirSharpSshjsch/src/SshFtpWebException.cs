/*
 * WebException subtype whose constructors chain into the three-argument one, filling in a default
 * message and a null inner exception.
 */
namespace Tamir.SharpSsh.jsch
{
	using System;
	using System.Net;

    public class SshFtpWebException : WebException
    {

        public SshFtpWebException(WebExceptionStatus status) : this(status, "Intenal error")
        {
        }

        public SshFtpWebException(WebExceptionStatus status, String message) : this(status, message, null)
        {
        }

        /// <summary>
        /// The base receives null as its WebResponse, so no response object is attached.
        /// </summary>
        public SshFtpWebException(WebExceptionStatus status, String message, Exception inner) : base(message, inner, status, null)
        {
        }
    }
}
