using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Obrabex.Sdx.Mail
{
    /// <summary>
    /// An exception for Mime errors encountered while
    /// parsing a MIME message
    /// </summary>
    [Serializable]
    public class MimeParseException: MimeException
    {
        /// <summary>
        /// Constructor for <see cref="Obrabex.Sdx.Mail.MimeParseException"/>
        /// </summary>
        public MimeParseException()
        {
        }

        /// <summary>
        /// Constructor for <see cref="Obrabex.Sdx.Mail.MimeParseException"/>
        /// </summary>
        /// <param name="message">Message to associate with this exception</param>
        public MimeParseException(string message) : base(message)
        {
        }

        /// <summary>
        /// Constructor for <see cref="Obrabex.Sdx.Mail.MimeParseException"/>
        /// </summary>
        /// <param name="message">Message to associate with this exception</param>
        /// <param name="inner">Inner exception associated with this exception</param>
        public MimeParseException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Constructor for <see cref="Obrabex.Sdx.Mail.MimeParseException"/>
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"></see> that holds the serialized object data about the exception being thrown. </param>
        /// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext"></see> that contains contextual information about the source or destination.</param>
        /// <exception cref="T:System.ArgumentNullException">The <paramref name="info">info</paramref> parameter is null. </exception>
        /// <exception cref="T:System.Runtime.Serialization.SerializationException">The class name is null or <see cref="P:System.Exception.HResult">HResult</see> is zero (0). </exception>
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        protected MimeParseException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
