/*
 * Models the SMTP DATA command: once the base class has handled the replies, it requires a 354
 * reply and otherwise throws SmtpException.
 */
using System;

namespace Obrabex.Sdx.Mail.Smtp
{
    class DataCommand : CommandBase
    {
        public override void ProcessResponses(SmtpResponse[] responses)
        {
            base.ProcessResponses(responses);

            // A 354 anywhere in the replies is enough; its position is not used.
            int index = Array.FindIndex<SmtpResponse>(responses, x => x.Code == 354);
            if (index == -1)
            {
                throw new SmtpException("Unexpected server response. DATA cannot be sent.");
            }
        }

        public override string ToString()
        {
            return "DATA";
        }
    }
}
