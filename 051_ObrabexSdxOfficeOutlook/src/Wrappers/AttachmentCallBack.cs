/*
 * Predicate over an Outlook Attachment, returning a bool for each one passed.
 */
using Microsoft.Office.Interop.Outlook;

namespace Obrabex.Sdx.Office.Outlook.Wrappers
{
    public delegate bool AttachmentCallBack(Attachment attachment);
}
