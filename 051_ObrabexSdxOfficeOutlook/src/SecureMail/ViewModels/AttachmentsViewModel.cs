/*
 * Keeps a list of wrappers in step with a compose item's attachments and adds to the item
 * directly; each wrapper is matched to its Outlook attachment by reference. Large file transfer is
 * tracked by a flag that turns on when a placeholder is wrapped or created and off through
 * DisableLargeFileTransfer or RemoveAllAttachments, and TotalSize is recomputed on every read, so
 * changes to the list raise its notification by hand.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using Microsoft.Office.Interop.Outlook;
using Obrabex.libraries.OutlookDeveloperFramework.OutlookExtenders;
using Obrabex.Libraries.SwitchPackager.Pipelines.Context;
using Obrabex.Sdx.Office.Outlook.Internal;
using Obrabex.Sdx.Office.Outlook.Wrappers;
using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;
using Attachment = Microsoft.Office.Interop.Outlook.Attachment;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.ViewModels
{
    /// <summary>
    /// The compose item's attachments as wrappers, plus the large file transfer (LFT) placeholders
    /// (".switchTransfer" files whose text is the original file's path).
    /// </summary>
    internal sealed class AttachmentsViewModel : ViewModelBase
    {
        private readonly MailItem _item;
        private readonly IMailProperties _mailProperties;
        private readonly Func<IMailComposeContext> _mailContext;
        private bool _largeFileActive;

        public AttachmentsViewModel(MailItem item, IMailProperties mailProperties, Func<IMailComposeContext> mailContext)
        {
            _item = item;
            _mailProperties = mailProperties;
            _mailContext = mailContext;
        }

        public event EventHandler ShowAddFileDialog;

        public ObservableCollection<ISdxAttachmentWrapper> Attachments { get; } = new ObservableCollection<ISdxAttachmentWrapper>();

        public bool IsInlineRepsonse { get; set; }

        public bool LargeFileActive
        {
            get => _largeFileActive;
            // Set raises PropertyChanged only when the value actually changes.
            set => Set(ref _largeFileActive, value);
        }

        /// <summary>
        /// Computed on each read, so nothing raises its change automatically; it has to be raised
        /// by hand after the list changes.
        /// </summary>
        public long TotalSize => Attachments.Sum(a => a.Size);

        public void RequestAddFile() => ShowAddFileDialog?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// Only wraps attachments not already in the list, so calling it again on the same
        /// collection adds no duplicates.
        /// </summary>
        public void WrapAttachments(Attachments attachments)
        {
            foreach (Attachment attachment in attachments)
            {
                if (GetWrapperForAttachment(attachment) == null)
                {
                    OnAttachmentAdd(attachment);
                }
            }
        }

        public ISdxAttachmentWrapper GetWrapperForAttachment(Attachment attachment)
        {
            // Matches by reference identity of the Outlook attachment object, not by name or
            // index; no match gives null.
            return Attachments.FirstOrDefault(a => ReferenceEquals(a.Item, attachment));
        }

        /// <summary>Wraps a new attachment; an attachment already wrapped keeps its wrapper.</summary>
        public ISdxAttachmentWrapper OnAttachmentAdd(Attachment attachment)
        {
            var existing = GetWrapperForAttachment(attachment);
            if (existing != null)
            {
                return existing;
            }

            var wrapper = new SdxAttachmentWrapper(attachment, _mailProperties);
            Attachments.Add(wrapper);
            // Wrapping a placeholder switches large file transfer on; removing it later does not
            // switch it off.
            if (wrapper.IsBackingFile())
            {
                LargeFileActive = true;
            }
            RaisePropertyChanged(nameof(TotalSize));
            return wrapper;
        }

        public void OnAttachmentRemove(Attachment attachment)
        {
            Remove(attachment);
        }

        public void Remove(Attachment attachment)
        {
            var wrapper = GetWrapperForAttachment(attachment);
            if (wrapper != null)
            {
                Attachments.Remove(wrapper);
                RaisePropertyChanged(nameof(TotalSize));
            }
        }

        public void Update()
        {
            RaisePropertyChanged(nameof(Attachments));
            RaisePropertyChanged(nameof(TotalSize));
        }

        public void AddNormalAttachment(string file, string name = null)
        {
            _item.Attachments.AddNormalAttachment(file, name);
        }

        public void AddInlineAttachment(string file, string name, string contentId)
        {
            _item.Attachments.AddInlineAttachment(file, name, contentId);
        }

        /// <summary>
        /// For example, file C:\data\report.iso gives a placeholder named report.iso plus
        /// LftBackingFileExtension inside a fresh temp folder, and its text is the full original
        /// path; the new folder per call keeps two files with the same name from colliding.
        /// </summary>
        public void AddLftAttachment(string file)
        {
            var folder = Path.Combine(Path.GetTempPath(), "switch", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var placeholder = Path.Combine(folder, Path.GetFileName(file) + SdxAttachmentWrapper.LftBackingFileExtension);
            File.WriteAllText(placeholder, file);
            LargeFileActive = true;
            _item.Attachments.AddNormalAttachment(placeholder);
        }

        public void DisableLargeFileTransfer()
        {
            LargeFileActive = false;
        }

        public void RemoveAllAttachments()
        {
            // ToArray takes a snapshot because the loop removes from the collection it would
            // otherwise be enumerating, which would throw.
            foreach (var attachment in Attachments.ToArray())
            {
                attachment.Remove();
                Attachments.Remove(attachment);
            }
            LargeFileActive = false;
            RaisePropertyChanged(nameof(TotalSize));
        }

        public void RemoveAllNormalAttachments()
        {
            // Placeholders and inline attachments are kept, and LargeFileActive is left as it is.
            foreach (var attachment in Attachments.Where(a => !a.IsBackingFile() && !a.IsInlineAttachment()).ToArray())
            {
                attachment.Remove();
                Attachments.Remove(attachment);
            }
            RaisePropertyChanged(nameof(TotalSize));
        }

        /// <summary>Removes the normal attachments without notifying the compose context.</summary>
        public void SilentRemoveAllNormalAttachents()
        {
            RemoveAllNormalAttachments();
        }

        public void DisposeAttachment(Guid attachmentId)
        {
            // An unknown id does nothing; a found wrapper leaves the list and is disposed, without
            // the attachment.Remove call the other removal paths make.
            var attachment = Attachments.FirstOrDefault(a => a.Id == attachmentId);
            if (attachment != null)
            {
                Attachments.Remove(attachment);
                attachment.Dispose();
            }
        }

        /// <summary>Runs the background DLP check once so the engine is loaded before the user sends.</summary>
        public void PreloadEngine()
        {
            // The context factory is invoked at call time; a null factory or a null context skips
            // the preload.
            var context = _mailContext?.Invoke();
            if (context != null)
            {
                // The check runs on a thread pool thread and is not awaited, so this returns at
                // once.
                Task.Run(() => context.PerformDlpBackground());
            }
        }
    }
}
