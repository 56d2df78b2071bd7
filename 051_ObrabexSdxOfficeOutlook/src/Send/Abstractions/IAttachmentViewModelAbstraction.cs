/*
 * Abstraction over an attachment view model. It exposes an observable list of
 * ISdxAttachmentWrapper, the LargeFileActive flag with DisableLargeFileTransfer, and methods to
 * add a normal attachment with an optional name and to remove all or only normal attachments.
 */
using Obrabex.Sdx.Office.Outlook.SecureMail.ViewModels;
using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;
using System.Collections.ObjectModel;

namespace Obrabex.Sdx.Office.Outlook.Send.Abstractions
{
    internal interface IAttachmentViewModelAbstraction
    {
        bool LargeFileActive { get; }

        ObservableCollection<ISdxAttachmentWrapper> Attachments { get; }

        void DisableLargeFileTransfer();

        void AddNormalAttachment(string file, string name = null);

        void RemoveAllAttachments();

        void RemoveAllNormalAttachments();
    }
}
