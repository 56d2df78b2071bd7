/*
 * Declares one method that takes no arguments and returns a maximum size as a long.
 */
using Obrabex.ControlLibraries.SecureMail;
using Obrabex.Common.Diagnostics;
using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;

namespace Obrabex.Sdx.Office.Outlook.Send.EmailSendContext
{
    interface IAttachmentSizeCalculator
    {
        long MaxSize();
    }
}
