/*
 * Ends the message body with CRLF and a lone dot, and stores the server's replies.
 */
namespace Obrabex.Sdx.Mail.Smtp
{
    class EndDataCommand : CommandBase
    {
        public SmtpResponse[] Responses;

        public override void ProcessResponses(SmtpResponse[] responses)
        {
            // Stored before the base call, so the replies stay recorded even if that call throws.
            Responses = responses;
            base.ProcessResponses(responses);
        }

        public override string ToString()
        {
            return "\r\n.";
        }
    }
}
