using System;

namespace Obrabex.Sdx.Mail.Smtp
{
    /// <summary>
    /// An SMTP failure: connection, protocol or internal error.
    /// </summary>
    [Serializable]
    public class SmtpException : Exception
    {
        public SmtpException(string message)
            : base(message)
        {
        }

        public SmtpException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// The server rejected a command; Response holds its reply.
    /// </summary>
    [Serializable]
    public class SmtpCommandException : SmtpException
    {
        public SmtpCommandException(SmtpResponse response)
            : base("SMTP command failed: " + response)
        {
            Response = response;
        }

        public SmtpResponse Response { get; }
    }

    /// <summary>
    /// The outcome for one recipient; Exception is null when the server accepted it.
    /// </summary>
    public class SmtpRecipientError
    {
        public string Address { get; set; }

        public SmtpCommandException Exception { get; set; }
    }

    /// <summary>
    /// One protocol line: IsOutput for a line sent, otherwise a line received.
    /// </summary>
    public class SmtpEventArguments : EventArgs
    {
        public bool IsOutput { get; set; }

        public string Data { get; set; }
    }
}
