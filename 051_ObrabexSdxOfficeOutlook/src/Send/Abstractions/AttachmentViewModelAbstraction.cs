/*
 * Exposes an AttachmentsViewModel through IAttachmentViewModelAbstraction by forwarding each
 * member to the wrapped view model, so callers read its Attachments and LargeFileActive and
 * trigger its removal and large-file methods without depending on the view model type.
 */
using System.Collections.ObjectModel;
using Obrabex.Sdx.Office.Outlook.SecureMail.ViewModels;
using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;

namespace Obrabex.Sdx.Office.Outlook.Send.Abstractions
{
    class AttachmentViewModelAbstraction : IAttachmentViewModelAbstraction
    {
        private readonly AttachmentsViewModel _attachmentsViewModel;

        private AttachmentViewModelAbstraction(AttachmentsViewModel attachmentsViewModel)
        {
            _attachmentsViewModel = attachmentsViewModel;
        }

        /// <summary>
        /// The constructor is private, so this factory is the only way to build an instance. It
        /// does not check for a null model, so a null would only fail on first member access.
        /// </summary>
        public static AttachmentViewModelAbstraction CreateWithModel(
            AttachmentsViewModel attachmentsViewModel)
        {
            return new AttachmentViewModelAbstraction(attachmentsViewModel);
        }

        public ObservableCollection<ISdxAttachmentWrapper> Attachments => _attachmentsViewModel.Attachments;

        public bool LargeFileActive => _attachmentsViewModel.LargeFileActive;

        public void DisableLargeFileTransfer()
        {
            _attachmentsViewModel.DisableLargeFileTransfer();
        }

        public void AddNormalAttachment(string file, string name = null)
        {
            _attachmentsViewModel.AddNormalAttachment(file, name);
        }

        public void RemoveAllAttachments()
        {
            _attachmentsViewModel.RemoveAllAttachments();
        }

        public void RemoveAllNormalAttachments()
        {
            // Removes only normal attachments, through the view model's
            // SilentRemoveAllNormalAttachents. RemoveAllAttachments above calls a different
            // view-model method.
            _attachmentsViewModel.SilentRemoveAllNormalAttachents();
        }
    }
}
