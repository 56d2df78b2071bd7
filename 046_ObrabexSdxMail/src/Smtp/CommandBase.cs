/*
 * Turns each SMTP command into an object that the session sends and then checks. The session
 * writes the command's text as one line, collects every line of the server's reply, and passes
 * them all to ProcessResponses, which throws on the first reply that is not a success. The MAIL
 * and RCPT commands only format an address. EhloCommand also reads the AUTH extension from its
 * reply into flags, and the session checks those flags before it sends AUTH.
 */
using System;

namespace Obrabex.Sdx.Mail.Smtp
{
    /// <summary>
    /// An SMTP command: ToString gives the command line, ProcessResponses checks the replies.
    /// </summary>
    abstract class CommandBase
    {
        /// <summary>
        /// Throws SmtpCommandException for the first reply that is not a success (4xx, 5xx).
        /// </summary>
        public virtual void ProcessResponses(SmtpResponse[] responses)
        {
            // Array.Find returns null when every reply is a success, so an empty reply array also
            // passes without an exception.
            var failed = Array.Find(responses, x => x.CodeType != ResponseCodeType.Success);
            if (failed != null)
                throw new SmtpCommandException(failed);
        }
    }

    class MailCommand : CommandBase
    {
        private readonly string _from;

        public MailCommand(string from)
        {
            _from = from;
        }

        public override string ToString()
        {
            return "MAIL FROM:<" + _from + ">";
        }
    }

    class RcptCommand : CommandBase
    {
        private readonly string _to;

        public RcptCommand(string to)
        {
            _to = to;
        }

        public override string ToString()
        {
            return "RCPT TO:<" + _to + ">";
        }
    }

    class EhloCommand : CommandBase
    {
        private readonly string _host;

        public EhloCommand(string host)
        {
            _host = host;
        }

        /// <summary>
        /// Starts with no flags and gains one flag for each recognised mechanism, so it only has a
        /// value after ProcessResponses has run.
        /// </summary>
        public SupportedAuthentication Authentication { get; private set; }

        /// <summary>
        /// Reads the mechanisms of the "AUTH" extension line.
        /// </summary>
        public override void ProcessResponses(SmtpResponse[] responses)
        {
            // The success check runs first, so a rejected EHLO throws before any mechanisms are
            // read.
            base.ProcessResponses(responses);
            foreach (var r in responses)
            {
                // Upper-casing the text and splitting on spaces and '=' treats both forms alike;
                // for example the message "auth=login plain" becomes the words AUTH, LOGIN and
                // PLAIN.
                var words = r.Message.ToUpperInvariant().Split(new[] { ' ', '=' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0 || words[0] != "AUTH")
                    continue;
                // The word AUTH itself matches no case, and any mechanism not listed below is
                // skipped.
                foreach (var w in words)
                {
                    switch (w)
                    {
                        case "LOGIN": Authentication |= SupportedAuthentication.Login; break;
                        case "NTLM": Authentication |= SupportedAuthentication.NTLM; break;
                        case "GSSAPI": Authentication |= SupportedAuthentication.GSSAPI; break;
                        // DIGEST-MD5 is recorded under the WDIGEST flag.
                        case "DIGEST-MD5": Authentication |= SupportedAuthentication.WDIGEST; break;
                        case "PLAIN": Authentication |= SupportedAuthentication.Plain; break;
                        case "CRAM-MD5": Authentication |= SupportedAuthentication.CramMD5; break;
                    }
                }
            }
        }

        public override string ToString()
        {
            return "EHLO " + _host;
        }
    }
}
