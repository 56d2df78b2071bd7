/*
 * ConfigureControl stores the path and starts the first attempt. Open publishes a loading view,
 * has the process engine open the package and hands the result to Show, which picks one outcome
 * view from the opener exception's reason. Every view reaches the host through
 * ControlViewStateChanged. Success and the final failures also report through
 * InformDecryptionComplete, but the policy notes and offline password views do not until a later
 * attempt or a denial. Those two views fill in the same OpenPackageResult and call Open again with
 * it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Obrabex.Common.Crypto;
using Obrabex.ControlLibraries.DynamicTextControl;
using Obrabex.ControlLibraries.PreviewPane.Events;
using Obrabex.ControlLibraries.PreviewPane.Interfaces;
using Obrabex.ControlLibraries.PreviewPane.Models;
using Obrabex.ControlLibraries.PreviewPane.Templates;
using Obrabex.ControlLibraries.PreviewPane.ViewModels;
using Obrabex.Libraries.Packages.Exceptions;
using Obrabex.Libraries.Packages.Models;
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Sdx.ClientServer.CSLib;
using Obrabex.Sdx.Container;
using Obrabex.Sdx.Mail;
using SdxPolicyNote = Obrabex.ControlLibraries.PreviewPane.ViewModels.SdxPolicyNote;

namespace Obrabex.ControlLibraries.PreviewPane
{
    /// <summary>
    /// Opens the package through the process engine and turns each outcome into the view model the pane
    /// shows: loading, the message or folder view, policy notes, offline password, request access,
    /// sign-in or an error. Policy notes and the offline password lead to a repeated attempt.
    /// </summary>
    internal sealed class PreviewViewModelConfigurator : IPreviewViewModelConfigurator
    {
        private readonly IProcessEngine _processEngine;
        private readonly IRequirePolicyNotes _policyNotes;
        private readonly IRequireSendAccessRequest _sendAccessRequest;
        /// <summary>
        /// Created at the first offline prompt and kept afterwards, so later prompts reuse the same
        /// instance.
        /// </summary>
        private SdxOfflineAccessViewModel _offlineAccess;
        /// <summary>
        /// Set by ShowFolderView and cleared when a message view is shown; the folder delegates
        /// below read it only when they are invoked.
        /// </summary>
        private SdxFolderViewViewModel _folderView;
        /// <summary>
        /// Kept so that retries from policy notes or the offline password reopen the same file.
        /// </summary>
        private string _pathToPackage;

        public PreviewViewModelConfigurator(IProcessEngine processEngine, IRequirePolicyNotes policyNotes, IRequireSendAccessRequest sendAccessRequest)
        {
            _processEngine = processEngine;
            _policyNotes = policyNotes;
            _sendAccessRequest = sendAccessRequest;
            // These lambdas look up _folderView at call time, so they follow whichever folder view
            // is current; with none, export progress is ignored, file nodes come back empty and
            // the directory null.
            ShowExportProgress = visible => { if (_folderView != null) _folderView.IsExportProgressVisible = visible; };
            SelectedAdvancedPackageFileNodes = () => _folderView?.SelectedAdvancedPackageFileNodes() ?? Enumerable.Empty<IFileNode>();
            SelectedAdvancedPackageDirectoryNode = () => _folderView?.SelectedAdvancedPackageDirectoryNode();
            SaveAdvancedPackageProgress = progress => _folderView?.SaveAdvancedPackageProgress(progress);
        }

        /// <summary>
        /// Host callbacks; every call site null-checks them, so an unset callback is simply
        /// skipped.
        /// </summary>
        public Action<object> ControlViewStateChanged { get; set; }
        public Action<InformDecryptionCompleteModel> InformDecryptionComplete { get; set; }
        public Action<OpenPackageContext, uint> OpenAttachmentRequest { get; set; }
        public Action<OpenPackageContext, uint> CopyAttachmentRequest { get; set; }
        public Action<OpenPackageContext, AttachmentEventArgs> SaveAttachmentRequest { get; set; }
        public Action<bool> ShowExportProgress { get; }
        public Func<IEnumerable<IFileNode>> SelectedAdvancedPackageFileNodes { get; }
        public Func<TreeViewItemModel> SelectedAdvancedPackageDirectoryNode { get; }
        public Action<ISaveAdvancedPackageProgress> SaveAdvancedPackageProgress { get; }

        public void ConfigureControl(string pathToPackage)
        {
            _pathToPackage = pathToPackage;
            // A null previous result marks this as a first attempt.
            Open(null);
        }

        /// <summary>
        /// On the UI thread the package is opened on a worker and the outcome posted back; without a
        /// synchronization context it runs inline.
        /// </summary>
        private void Open(OpenPackageResult previous)
        {
            // The loading view goes out before any work starts, so it stays visible for the whole
            // attempt.
            ControlViewStateChanged?.Invoke(new SdxLoadingViewModel());
            // Copied into a local so the worker uses the path of this attempt even if
            // ConfigureControl is called again meanwhile.
            var path = _pathToPackage;
            var ui = SynchronizationContext.Current;
            if (ui == null)
            {
                Show(Process(path, previous));
                return;
            }

            // Process catches the engine's exceptions and returns them as a result, and Show is
            // posted back to the captured context because it updates view models.
            Task.Run(() => Process(path, previous)).ContinueWith(t => ui.Post(_ => Show(t.Result), null));
        }

        private PackageResult Process(string path, OpenPackageResult previous)
        {
            try
            {
                return _processEngine.Process(path, previous);
            }
            catch (Exception ex)
            {
                // A thrown failure becomes a result with a PackageOpenerException wrapping the
                // original, so Show handles it the same way as a reported failure.
                var failed = new ValidateAccessRequestResult { PackageOpenerException = new PackageOpenerException(ex.Message, ex) };
                return new PackageResult { OpenPackageResult = new OpenPackageResult { ValidateAccessRequestResult = failed } };
            }
        }

        private void Show(PackageResult result)
        {
            var open = result.OpenPackageResult;
            // Success needs both a decrypted package and an open context. Any other result counts
            // as a failure even without an exception; then error is null, the switch takes the
            // default case and the error view gets a null message.
            if (result.DecryptedPackage != null && open?.OpenPackageContext != null)
            {
                ShowPackage(result);
                return;
            }

            var error = open?.ValidateAccessRequestResult?.PackageOpenerException;
            var denial = (error?.InnerException as AccessDeniedException)?.Reason;
            switch (error?.Reason)
            {
                case PackageOpenExceptionReason.RequiresPolicyNotes:
                    ShowPolicyNotes(open);
                    break;
                // A first request and a wrong password share the offline view; only the wrong
                // password adds the error text as a note.
                case PackageOpenExceptionReason.RequestOfflinePassword:
                case PackageOpenExceptionReason.InvalidPassword:
                    ShowOfflineAccess(open, error);
                    break;
                // Goes through Fail so the host also learns that this attempt failed.
                case PackageOpenExceptionReason.NotSignedIn:
                    Fail(new SdxSignInViewModel());
                    break;
                case PackageOpenExceptionReason.RecipientNotAllowed:
                    ShowRequestAccess(open);
                    break;
                default:
                    // The package library reports a refused recipient as an unknown reason around the server's denial.
                    if (denial == AccessDenialReason.RecipientNotAllowed)
                        ShowRequestAccess(open);
                    else
                        Fail(new SdxErrorViewModel { Message = error?.Message });
                    break;
            }
        }

        private void ShowPackage(PackageResult result)
        {
            var context = result.OpenPackageResult.OpenPackageContext;
            // The advanced structure selects the folder view; any other package gets the message
            // view.
            if (context.IsAdvancedStructure)
            {
                ShowFolderView(result, context);
            }
            else
            {
                // Cleared so the folder delegates stop acting on a view that is no longer shown.
                _folderView = null;
                ControlViewStateChanged?.Invoke(MessageView(result.DecryptedPackage, context));
            }

            // Sent after the view is published; the principal name is null when CreatedBy is null.
            InformDecryptionComplete?.Invoke(new InformDecryptionCompleteModel { Success = true, UserPrincipalName = context.CreatedBy?.UserPrincipalName, PackageResult = result });
        }

        // Apart from ShowPackage, so the message path never loads the folder view's WPF types.
        private void ShowFolderView(PackageResult result, OpenPackageContext context)
        {
            // A fresh folder view for every successful open, set up from the whole result.
            _folderView = new SdxFolderViewViewModel();
            _folderView.ViewmodelSetup(result);
            // Acts on the current selection rather than on the command parameter: one request per
            // selected file node, and none when nothing is selected.
            _folderView.OpenAttachmentCommand = new DelegateCommand(_ =>
            {
                foreach (var node in SelectedAdvancedPackageFileNodes())
                    OpenAttachmentRequest?.Invoke(context, node.NodeId);
            });
            ControlViewStateChanged?.Invoke(_folderView);
        }

        private SdxViewMessageViewModel MessageView(DecryptedPackage package, OpenPackageContext context)
        {
            // The HTML body wins when present; otherwise the plain body is shown.
            var view = new SdxViewMessageViewModel
            {
                Subject = package.Subject,
                MediaLabel = package.MediaLabel,
                MessageBody = package.HtmlBody ?? package.Body,
                Sender = Recipient(package.Sender),
                Received = package.CreatedTime,
                Verified = package.IntegrityVerified,
                CanExtractFiles = context.CanExtractFiles,
                SecureAccess = context.SecureAccess,
            };
            foreach (var to in package.ToRecipients) view.To.Add(Recipient(to));
            foreach (var cc in package.CcRecipients) view.Cc.Add(Recipient(cc));
            // State is not set, so each attachment starts at None and shows no download progress.
            foreach (var a in package.Attachments)
                view.Attachments.Add(new SdxPreviewAttachment { NodeId = a.NodeId, FileName = a.FileName, Type = a.Type, FileSize = a.FileSize });

            // The attachment commands take the attachment; saving with no attachment saves them all.
            view.OpenAttachmentCommand = new DelegateCommand(a => OpenAttachmentRequest?.Invoke(context, ((SdxPreviewAttachment)a).NodeId));
            view.CopyCommand = new DelegateCommand(a => CopyAttachmentRequest?.Invoke(context, ((SdxPreviewAttachment)a).NodeId));
            view.SaveAttachmentCommand = new DelegateCommand(a => SaveAttachmentRequest?.Invoke(context,
                a is SdxPreviewAttachment attachment ? new AttachmentEventArgs(false, attachment.NodeId) : new AttachmentEventArgs(true, 0)));
            return view;
        }

        /// <summary>
        /// An empty or null display name falls back to the address, so a sender without a name
        /// shows the address in both fields.
        /// </summary>
        private static SdxPreviewRecipient Recipient(MimeAddress address) =>
            new SdxPreviewRecipient { DisplayName = string.IsNullOrEmpty(address.DisplayName) ? address.Address : address.DisplayName, EmailAddress = address.Address };

        /// <summary>
        /// Offline the notes come with the package; online they are fetched by id. Accepting checks each
        /// answer against its pattern, then opens again with the accept strings.
        /// </summary>
        private void ShowPolicyNotes(OpenPackageResult open)
        {
            // Notes already in the result win; otherwise they are fetched for the MediaId, with an
            // empty id array when no ids are listed.
            var notes = open.RequiredPolicyNotes
                ?? _policyNotes.ProvidePolicyNotes(open.MediaId, open.RequiredPolicyNoteIds?.ToArray() ?? new string[0]).ToArray();
            // views keeps the order of notes, which the Zip below relies on to pair each answer
            // with its note.
            var views = notes.Select(n => new SdxPolicyNote
            {
                Title = n.Title, BodyHtml = n.BodyHtml, AcceptText = n.AcceptText, DenyText = n.DenyText, Question = n.Question, IsQuestion = n.IsQuestion,
                IdWithoutCookie = n.IdWithoutCookie, ValidationPattern = n.ValidationPattern, ValidationHint = n.ValidationHint,
            }).ToList();

            var viewModel = new SdxPolicyNotesViewModel
            {
                RequiredPolicyNotes = new ObservableCollection<SdxPolicyNote>(views),
                PolicyNoteCount = views.Count,
                AcceptedPolicyNotes = new List<SdxPolicyNote>(),
                AcceptedPolicyNoteAnswers = new Dictionary<string, string>(),
            };
            viewModel.AcceptPolicyCommand = new DelegateCommand(_ =>
            {
                // A note fails only when it is a question with a non-empty pattern its answer
                // doesn't match. A null answer is tested as empty, so pattern ^\d+$ with no answer
                // fails.
                foreach (var view in views)
                    view.HasErrorState = view.IsQuestion && !string.IsNullOrEmpty(view.ValidationPattern) && !Regex.IsMatch(view.Answer ?? string.Empty, view.ValidationPattern);
                // Any failure stops here and leaves the view open for correction; the flags are
                // recomputed on every press, so corrected answers clear.
                if (views.Any(v => v.HasErrorState))
                    return;

                viewModel.AcceptedPolicyNotes.AddRange(views);
                // Answers are keyed by IdWithoutCookie; a later note with the same key overwrites
                // the earlier one.
                foreach (var view in views.Where(v => v.IsQuestion))
                    viewModel.AcceptedPolicyNoteAnswers[view.IdWithoutCookie] = view.Answer;
                // Each accept string is built from the library note's id, question and
                // normalizations plus the user's answer, and stored on the same OpenPackageResult
                // the retry receives.
                open.AcceptedPolicyNotes = notes.Zip(views, (n, v) => new Obrabex.Libraries.Packages.Models.SdxPolicyNote
                {
                    Id = n.Id, Question = n.Question, Answer = v.Answer, Normalizations = n.Normalizations,
                }.GetAcceptString()).ToArray();
                Open(open);
            });
            // Denying shows the first non-empty deny text, reports failure and starts no retry.
            viewModel.DenyPolicyCommand = new DelegateCommand(_ =>
            {
                viewModel.OnDenyMessage = views.Select(v => v.DenyText).FirstOrDefault(t => !string.IsNullOrEmpty(t));
                Inform(false);
            });
            ControlViewStateChanged?.Invoke(viewModel);
        }

        /// <summary>
        /// One view model serves every attempt, so its lock-out counter runs on while the same package is shown.
        /// </summary>
        private void ShowOfflineAccess(OpenPackageResult open, PackageOpenerException error)
        {
            _offlineAccess = _offlineAccess ?? new SdxOfflineAccessViewModel();
            _offlineAccess.LabelPackage = open.MediaLabel;
            _offlineAccess.Clear();
            // Empty on a first request; after a wrong password it shows the library's error
            // message.
            _offlineAccess.LabelNote = error.Reason == PackageOpenExceptionReason.InvalidPassword ? error.Message : string.Empty;
            // Replaced on every prompt so that it captures this attempt's OpenPackageResult.
            _offlineAccess.AccessPackageCommand = new DelegateCommand(_ =>
            {
                // The typed password goes onto the result as a Secret, and the package opens again
                // with it.
                open.OfflinePassword = Secret.FromString(_offlineAccess.Password);
                Open(open);
            });
            ControlViewStateChanged?.Invoke(_offlineAccess);
        }

        private void ShowRequestAccess(OpenPackageResult open)
        {
            var viewModel = new SdxRequestAccessViewModel { AccessRequestState = AccessRequestState.Message };
            // Sending runs on the thread that executes the command. Success shows the localized
            // completion text and switches to Complete; any exception shows its message and
            // switches to Error.
            viewModel.RequestAccessCommand = new DelegateCommand(_ =>
            {
                try
                {
                    _sendAccessRequest.ProvideSendAccessRequest(open.MediaId, viewModel.RequestAccessMessage, viewModel.NotifyOnResponse);
                    viewModel.CompleteText = FileReaderCache.ObrabexFileReader["WpfRequestAccessComplete"];
                    viewModel.AccessRequestState = AccessRequestState.Complete;
                }
                catch (Exception ex)
                {
                    viewModel.RequestAccessResponse = ex.Message;
                    viewModel.AccessRequestState = AccessRequestState.Error;
                }
            });
            // Shown through Fail, so the host is told of the failure before any access request is
            // sent.
            Fail(viewModel);
        }

        private void Fail(SdxBaseViewModel viewModel)
        {
            ControlViewStateChanged?.Invoke(viewModel);
            Inform(false);
        }

        private void Inform(bool success)
        {
            // Failure reports carry neither a principal name nor a package result.
            InformDecryptionComplete?.Invoke(new InformDecryptionCompleteModel { Success = success });
        }
    }
}
