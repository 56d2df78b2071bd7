/*
 * Drives a secure-message preview pane. Update records the model, shows a loading view, opens the
 * container on the thread pool, fills Message from the package and moves State to Loaded, or to a
 * sign-in, offline, policy-notes, error or empty state on failure. The opened package lives in
 * OpenPackageResult until Clear, which cancels the model, empties Message and releases it. Update
 * replaces OpenPackageResult without disposing the earlier one. Fill only appends to
 * Message.Attachments, which only Clear empties. Reply and Forward extract files into fresh
 * folders under TemporaryPath and raise events for the pane, and Dispose deletes that whole
 * folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Obrabex.ControlLibraries.PreviewPane.Events;
using Obrabex.ControlLibraries.PreviewPane.Models;
using Obrabex.ControlLibraries.PreviewPane.ViewModels;
using Obrabex.ControlLibraries.SecureMail;
using Obrabex.Libraries.SessionManagement;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.Container;
using Obrabex.Sdx.Mail;
using Obrabex.Sdx.Office.Outlook.Analytic.Context;
using Obrabex.Sdx.Office.Outlook.SecureMail.Interfaces;
using Obrabex.Sdx.PackageProcessor;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.ViewModels
{
    /// <summary>
    /// The preview pane's view model: opens the message's package (Update), keeps the state the pane
    /// shows, and raises the user's reply/forward/save/download/decrypt requests to the pane.
    /// </summary>
    internal sealed class SdxPreviewViewModel : SdxBaseViewModel, IDisposable
    {
        /// <summary>
        /// Name of the package entry that holds the MIME message. It is left out of the attachment
        /// list and out of forwarded files, and it is the entry Fill and ExtractInlineAttachments
        /// parse.
        /// </summary>
        private const string MessageBodyName = "MessageBody.eml";
        /// <summary>
        /// Passed in by the constructor and not read anywhere else in this class.
        /// </summary>
        private readonly IMediaInfoProvider _mediaInfoProvider;
        private readonly IEsiSession _session;
        private PreviewState _state;
        private SdxBaseViewModel _content;
        private OutlookPreviewModel _model;
        /// <summary>
        /// The body text as read, HTML if the message has it, otherwise plain text, and never
        /// sanitized. Reply and forward pass it on. It stays null until Fill finds a body view, and
        /// ExtractInlineAttachments returns nothing while it is null.
        /// </summary>
        private string _body;

        public SdxPreviewViewModel(IMediaInfoProvider mediaInfoProvider, IEsiSession session)
        {
            _mediaInfoProvider = mediaInfoProvider;
            _session = session;
            // A folder per instance under the temp path, named with a 32-digit "N" GUID, so two
            // panes never share files. It is only combined here, not created. NewExtractFolder
            // creates subfolders in it, and Dispose deletes it recursively.
            TemporaryPath = Path.Combine(Path.GetTempPath(), "switch", Guid.NewGuid().ToString("N"));
        }

        public event Action<OnReplyEventArgs> OnReply;
        public event Action<OnForwardEventArgs> OnForward;
        public event Action<AttachmentEventArgs> OnSaveAttachment;
        public event Action<DownloadAttachmentEventArgs> OnDownloadAttachment;
        public event Action<DownloadAttachmentEventArgs> OnCancelDownloadAttachment;
        public event Action<EventArgs> OnDecrypt;
        public event Action<OnDecryptEventArgs> OnPermanentDecrypt;
        public event Action<EventArgs> StartSecureAccessTimer;

        public PreviewState State
        {
            get => _state;
            set
            {
                _state = value;
                OnPropertyChanged(nameof(State));
            }
        }

        /// <summary>The view the pane's template selector shows for the current state.</summary>
        public SdxBaseViewModel Content
        {
            get => _content;
            private set
            {
                _content = value;
                OnPropertyChanged(nameof(Content));
            }
        }

        public SdxViewMessageViewModel Message { get; } = new SdxViewMessageViewModel();

        public OpenPackageResult OpenPackageResult { get; private set; }

        public IAnalyticsCallback AnalyticsCallback { get; set; }

        public string EntryId { get; set; }

        /// <summary>Set by the read inspector's pane; the explorer's reading pane leaves it false.</summary>
        public bool Inspector { get; set; }

        public string TemporaryPath { get; }

        public MediaId MediaId { get; private set; }

        public string MediaLabel => Message.MediaLabel;

        public MimeAddress Sender { get; private set; }

        public bool SecureAccess => Message.SecureAccess;

        /// <summary>Permanent decryption needs an opened package.</summary>
        public bool CanPermanentDecrypt => State == PreviewState.Loaded && OpenPackageResult?.Reader != null;

        /// <summary>Opens the model's container file; a null model (not a secure message) shows Outlook's pane.</summary>
        public async Task Update(OutlookPreviewModel model)
        {
            _model = model;
            // A missing container file counts the same as a null model: the state goes to None and
            // no package is opened.
            if (model == null || model.ContainerFile == null)
            {
                State = PreviewState.None;
                return;
            }

            // In every branch Content is assigned before State, so when State changes Content
            // already holds the matching view.
            Content = new SdxLoadingViewModel();
            State = PreviewState.Loading;
            try
            {
                // Opening reads the file and decrypts, so it runs on the thread pool. The rest of
                // Update resumes on the caller's synchronization context.
                var result = await Task.Run(() => Open(model));
                // The model keeps the same result object, so holders of the model can reach the
                // reader too.
                model.OpenPackageResult = OpenPackageResult = result;
                MediaId = result.OpenContext.MediaId;
                Fill(result.Reader);
                Content = Message;
                State = PreviewState.Loaded;
                // Analytics hear of completion only after the message is filled and shown.
                AnalyticsCallback?.DecryptionComplete();
                if (SecureAccess)
                {
                    StartSecureAccessTimer?.Invoke(EventArgs.Empty);
                }
            }
            catch (PackageOpenerException e)
            {
                // Known open failures become their own views; see SetOpenFailure.
                SetOpenFailure(e);
            }
            catch (OperationCanceledException)
            {
                // Raised by ThrowOnCancel after Clear cancelled the model. The pane returns to
                // None instead of showing an error.
                State = PreviewState.None;
            }
            catch (Exception e)
            {
                // Title and text are the same string, so SetFailedWithMessage shows it once.
                SetFailedWithMessage(e.Message, e.Message);
            }
        }

        private OpenPackageResult Open(OutlookPreviewModel model)
        {
            // On success the stream stays open and is owned by the result, which CloseResult
            // disposes. On any failure the catch disposes the stream and the context and rethrows
            // the original exception.
            var stream = File.OpenRead(model.ContainerFile);
            var context = new OpenPackageContext();
            try
            {
                var reader = new PackageOpener(_session).OpenContainer(stream, context);
                // Checked after the open, so a Clear during a slow open turns into
                // OperationCanceledException here and the stream and context are released.
                model.ThrowOnCancel();
                return new OpenPackageResult
                {
                    Reader = reader,
                    OpenContext = context,
                    ContainerFile = model.ContainerFile,
                    ContainerStream = stream,
                    EntryId = model.EntryId,
                    IsCloudPackage = model.IsLftMessage,
                    LftLink = model.LftContainerLink
                };
            }
            catch
            {
                stream.Dispose();
                context.Dispose();
                throw;
            }
        }

        private void Fill(IContainerReader reader)
        {
            Message.MediaLabel = reader.PackageLabel;
            Message.Subject = reader.Subject;
            // Only file entries directly under the root are listed. Type is the extension, so
            // "report.pdf" gives ".pdf", and a size the reader can't give (null) shows as 0.
            foreach (var node in reader.RootNode.Entries.OfType<IFileNode>().Where(n => n.Name != MessageBodyName))
            {
                Message.Attachments.Add(new SdxPreviewAttachment
                {
                    NodeId = node.NodeId,
                    FileName = node.Name,
                    Type = Path.GetExtension(node.Name),
                    FileSize = reader.GetNodeDefaultStreamLengthUncompressed(node.NodeId) ?? 0
                });
            }

            // The body is parsed only when the reader reports a message and the body entry exists.
            // Otherwise Sender, the body and _body keep their earlier values.
            if (reader.IsMessage() && reader.RootNode.FindChild(MessageBodyName) is INode body)
            {
                using (var message = new MimeMessage(reader.OpenNodeStream(body.NodeId), true, true))
                {
                    Sender = message.From;
                    // With no From header, both Sender and Message.Sender are null.
                    Message.Sender = message.From == null ? null : new SdxPreviewRecipient { DisplayName = message.From.DisplayName, EmailAddress = message.From.Address };
                    // HTML is preferred, with plain text as the fallback. If neither exists, _body
                    // is left unchanged.
                    var view = message.HasHtmlView ? message.HtmlView : message.PlainTextView;
                    if (view != null)
                    {
                        using (var text = new StreamReader(view.CreateContentStreamReader()))
                        {
                            _body = text.ReadToEnd();
                        }
                    }

                    // The browser gets the body as ModelExtensions gives it a policy note: remote images
                    // removed, so opening the mail fetches nothing, and inline (cid:) images embedded.
                    // Reply and forward keep the body as sent, with its cid: references.
                    Message.MessageBody = HtmlWebBrowserServices.FixDocumentType(
                        new HtmlSanitizer().Sanitize(message, "data:", "data:", HtmlSanitizerOptions.RemoveRemoteImages, out _));
                }
            }
        }

        private void SetOpenFailure(PackageOpenerException e)
        {
            // Three reasons map to dedicated views. Any other reason falls through to the error
            // view with the exception text.
            switch (e.Reason)
            {
                case PackageOpenExceptionReason.NotSignedIn:
                    Content = new SdxSignInViewModel();
                    State = PreviewState.SignIn;
                    break;
                case PackageOpenExceptionReason.RequestOfflinePassword:
                    Content = new SdxOfflineAccessViewModel();
                    State = PreviewState.OfflineAccess;
                    break;
                case PackageOpenExceptionReason.RequiresPolicyNotes:
                    Content = new SdxPolicyNotesViewModel();
                    State = PreviewState.PolicyNotes;
                    break;
                default:
                    SetFailedWithMessage(e.Message, e.Message);
                    break;
            }
        }

        public void SetFailedWithMessage(string title, string message)
        {
            // The title is shown alone when the message is empty or equal to it. Title "A" with
            // message "A" shows "A", and title "A" with message "B" shows "A", a newline, then
            // "B".
            Content = new SdxErrorViewModel { Message = string.IsNullOrEmpty(message) || message == title ? title : title + Environment.NewLine + message };
            State = PreviewState.Error;
        }

        public void SetAttachmentState(uint nodeId, LftState state, string filePath = null)
        {
            // Matched by node id. An unknown id, or an empty list, changes nothing.
            var attachment = Message.Attachments.FirstOrDefault(a => a.NodeId == nodeId);
            if (attachment != null)
            {
                attachment.State = state;
            }
        }

        public void SetAllAttachmentState(LftState state)
        {
            foreach (var attachment in Message.Attachments)
            {
                attachment.State = state;
            }
        }

        /// <summary>
        /// A reply carries only the inline images the body references. A forward also carries the
        /// package files.
        /// </summary>
        public void Reply(bool all) => OnReply?.Invoke(new OnReplyEventArgs(EntryId, _body, all, ExtractInlineAttachments(NewExtractFolder())));

        public void Forward()
        {
            var folder = NewExtractFolder();
            // Both sets go into one fresh folder: package files at its top, inline images in
            // numbered subfolders.
            OnForward?.Invoke(new OnForwardEventArgs(EntryId, _body, ExtractInlineAttachments(folder), ExtractFiles(folder)));
        }

        /// <summary>A new folder under TemporaryPath for one reply or forward; the pane deletes the files once attached.</summary>
        private string NewExtractFolder() => Directory.CreateDirectory(Path.Combine(TemporaryPath, Guid.NewGuid().ToString("N"))).FullName;

        /// <summary>The package's files (all but the message body), extracted for a forward to attach.</summary>
        private string[] ExtractFiles(string folder)
        {
            var reader = OpenPackageResult?.Reader;
            if (reader == null)
            {
                // With no package open, a forward carries no files.
                return new string[0];
            }

            var extractor = new NodeExtractor(reader);
            var files = new List<string>();
            foreach (var node in reader.RootNode.Entries.OfType<IFileNode>().Where(n => n.Name != MessageBodyName))
            {
                // GetFileName drops any directory part of the entry name, so every file lands
                // directly in the folder.
                var file = Path.Combine(folder, Path.GetFileName(node.Name));
                extractor.ExtractNode(node.NodeId, file, null);
                files.Add(file);
            }

            return files.ToArray();
        }

        /// <summary>
        /// The message body's parts that it references as cid: images, each written to its own folder so that
        /// equal names don't collide; the pane adds them inline under their content id.
        /// </summary>
        private InlineAttachment[] ExtractInlineAttachments(string folder)
        {
            var reader = OpenPackageResult?.Reader;
            // Needs the body text, an open reader and the body entry. Without any of them, nothing
            // is extracted.
            if (_body == null || reader == null || !(reader.RootNode.FindChild(MessageBodyName) is INode body))
            {
                return new InlineAttachment[0];
            }

            var inline = new List<InlineAttachment>();
            using (var message = new MimeMessage(reader.OpenNodeStream(body.NodeId), true, true))
            {
                // Parts without a content id can't be referenced by cid:, so they are skipped.
                foreach (var part in message.Attachments.Where(p => !string.IsNullOrEmpty(p.ContentId)))
                {
                    // The part is kept only if the body contains "cid:" followed by its id in RFC
                    // 2392 URL form. Unreferenced parts stay out of the reply.
                    if (!_body.Contains("cid:" + MimeParseTools.ConvertToRfc2392Url(part.ContentId)))
                    {
                        continue;
                    }

                    var name = Path.GetFileName(part.Name ?? string.Empty);
                    // Each image gets its own subfolder, "inline0", "inline1" and so on, numbered
                    // by how many were kept before it. A name that is empty or only dots and
                    // spaces, such as "..", is saved as "image".
                    var file = Path.Combine(Directory.CreateDirectory(Path.Combine(folder, "inline" + inline.Count)).FullName, name.Trim('.', ' ').Length == 0 ? "image" : name);
                    using (var source = part.CreateContentStreamReader())
                    using (var target = File.Create(file))
                    {
                        source.CopyTo(target);
                    }

                    // The content id is stored without surrounding spaces and angle brackets, so "
                    // <logo@x> " becomes "logo@x". The original part name stays as the display
                    // name.
                    inline.Add(new InlineAttachment(file, part.Name, part.ContentId.Trim().Trim('<', '>')));
                }
            }

            return inline.ToArray();
        }

        public void SaveAttachment(bool all, uint nodeId) => OnSaveAttachment?.Invoke(new AttachmentEventArgs(all, nodeId));

        public void DownloadAttachment(DownloadAttachmentEventArgs args) => OnDownloadAttachment?.Invoke(args);

        public void CancelDownloadAttachment(DownloadAttachmentEventArgs args) => OnCancelDownloadAttachment?.Invoke(args);

        public void Decrypt() => OnDecrypt?.Invoke(EventArgs.Empty);

        public void PermanentDecrypt()
        {
            AnalyticsCallback?.PermanentDecryptPressed();
            // The reader is passed only when it is a ContainerReader, otherwise null, along with
            // TemporaryPath as the working folder.
            OnPermanentDecrypt?.Invoke(new OnDecryptEventArgs(OpenPackageResult?.Reader as ContainerReader, TemporaryPath));
        }

        public override void Clear()
        {
            // Cancelling first makes an Update still opening end in OperationCanceledException and
            // fall back to None.
            _model?.Cancel();
            _model = null;
            Message.Clear();
            _body = null;
            CloseResult();
            Sender = null;
            MediaId = null;
            Content = null;
        }

        private void CloseResult()
        {
            // The property is cleared before anything is disposed, so nothing reads a result that
            // is being torn down.
            var result = OpenPackageResult;
            OpenPackageResult = null;
            if (result != null)
            {
                (result.Reader as IDisposable)?.Dispose();
                result.OpenContext?.Dispose();
                result.ContainerStream?.Dispose();
                result.Close();
            }
        }

        public void Dispose()
        {
            Clear();
            try
            {
                // Recursive delete. IO and access errors, such as a file still in use, are
                // swallowed, so Dispose never throws and the folder may stay behind.
                if (Directory.Exists(TemporaryPath))
                {
                    Directory.Delete(TemporaryPath, true);
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }
}
