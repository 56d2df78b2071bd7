using System;

namespace Obrabex.Sdx.Mail
{
    /// <summary>
    /// flags for message recipient types
    /// </summary>
    [Flags]
    public enum RecipientTypes
    {
        /// <summary>
        /// recipients in the To field
        /// </summary>
        To = 0x01,
        /// <summary>
        /// recipients in the Cc field
        /// </summary>
        Cc = 0x02,
        /// <summary>
        /// recipients in the Bcc field
        /// </summary>
        Bcc = 0x04,
        /// <summary>
        /// combines To, Cc and Bcc i.e. All visible recipients
        /// </summary>
        All = To | Cc | Bcc,
        /// <summary>
        /// Required message header "X-Receiver"
        /// </summary>
        XReceiver = 0x08,
        /// <summary>
        /// MTA generated 822-Envelope-To
        /// </summary>
        EnvelopeTo = 0x10
    }
}
