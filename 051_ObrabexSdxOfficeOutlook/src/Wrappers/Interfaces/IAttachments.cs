/*
 * Exposes an item's AttachmentsViewModel as a read-only property.
 */
using Obrabex.Sdx.Office.Outlook.SecureMail.ViewModels;

namespace Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces
{
    internal interface IAttachments
    {
        AttachmentsViewModel AttachmentsViewModel { get; }
    }
}
