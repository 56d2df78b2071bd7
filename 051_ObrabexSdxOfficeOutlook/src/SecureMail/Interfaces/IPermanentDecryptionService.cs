/*
 * Declares one asynchronous operation on an Outlook MailItem, given a ContainerReader, a temporary
 * path and the preview view model, which returns a Task for the caller to await.
 */
using System.Threading.Tasks;
using Obrabex.Libraries.ProtectionAbstraction;
using Obrabex.Sdx.Office.Outlook.Internal;
using Obrabex.Sdx.Office.Outlook.SecureMail.ViewModels;
using Microsoft.Office.Interop.Outlook;
using Obrabex.Libraries.Core;
using Obrabex.Sdx.PackageProcessor;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Interfaces
{
    internal interface IPermanentDecryptionService
    {
        Task PermanentDecryptMailItem(MailItem item, ContainerReader reader, string temporaryPath, SdxPreviewViewModel viewModel);
    }
}
