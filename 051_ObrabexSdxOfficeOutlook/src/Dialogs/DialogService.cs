/*
 * Puts up every add-in prompt through one dialog host. Each public method first hands Outlook's
 * active window to the host, builds a data object for the view, and passes it with a handler whose
 * OK callback records the outcome in a local or in the caller's selection parameters. The methods
 * read that outcome right after the host call returns, so they rely on the host returning only
 * once the dialog is closed. Several methods return true for a cancel, which is the value they
 * hold unless OK is pressed. Panel titles fall back to text resources when the supplied text has
 * none.
 */
using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Obrabex.ControlLibraries.DialogViews;
using Obrabex.ControlLibraries.DialogViews.Data;
using Obrabex.ControlLibraries.SecureMail.Extensions;
using Obrabex.ControlLibraries.ViewHost.Services;
using Obrabex.Sdx.Office.Outlook.Internal;
using Obrabex.Sdx.Office.Outlook.Legacy;
using Obrabex.Sdx.PackageProcessor;
using Obrabex.Sdx.Office.Outlook.Wrappers;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.ControlLibraries.DynamicTextControl;
using ClassificationModels = Obrabex.ControlLibraries.DialogViews.Models;

namespace Obrabex.Sdx.Office.Outlook.Dialogs
{
    internal class DialogService : IDialogService
    {
        // The legacy code reads the text resources through this static name; it is the registered reader.
        private static Obrabex.ControlLibraries.DynamicTextControl.Contract.IObrabexFileReader ObrabexFileReader => CommonServiceLocator.ServiceLocator.Current.GetInstance<Obrabex.ControlLibraries.DynamicTextControl.Contract.IObrabexFileReader>();

        private readonly string _clientVersion;
        private readonly IShowAsDialog _dialogHost;

        /// <summary>
        /// Win32 call used to bring the open dialog to the front; here the handle is passed as an
        /// int.
        /// </summary>
        [DllImport("User32.dll", EntryPoint = "SetForegroundWindow")]
        private static extern int SetForegroundWindow(int hWnd);

        public DialogService(IShowAsDialog dialogHost)
        {
            _dialogHost = dialogHost;
            // The version line for error dialogs is formatted once here from the add-in version
            // and reused for every error dialog.
            _clientVersion = ObrabexFileReader.ReplaceWithParameters("TaskDialogVersionFormat1", new object[] { Internal.Utilities.GetAddinVersion().ToModernDateFormat() });
        }

        public void EnsurePromptVisible()
        {
            // When no dialog window is open the handle is zero, and nothing is brought forward.
            if (_dialogHost.DialogWindow != IntPtr.Zero)
            {
                SetForegroundWindow(_dialogHost.DialogWindow.ToInt32());
            }
        }

        public bool ShowClassificationDialog(SecurityLabelRequestException securityLabelException, DEMSelectionParameters parameters, ClassificationPolicy policy)
        {
            ShowWindow();

            var informationControlData = BuildSecurityLabelBasedInfoControl(securityLabelException);
            // One handler instance is given to the host twice, as the dialog data and as the
            // result handler; its ShouldCancel is what the method returns.
            var classificationHandler = new ClassificationHandler(securityLabelException, parameters, policy, _dialogHost, informationControlData);

            _dialogHost.ClassificationDialog(classificationHandler, classificationHandler);
            return classificationHandler.ShouldCancel;
        }

        public bool ShowDlpMatchesConfirmationDialog(DEMSelectionParameters parameters, TagRequestException tagException)
        {
            ShowWindow();

            // Only the OK callback clears this, so Cancel or closing the window returns true.
            var cancelled = true;
            var informationControlData = InformationControlDataBuilder.Build(tagException.Details.Question);

            // The title is the question's own title when that is not blank, otherwise the
            // request's title when that is not empty, otherwise a resource. For example, a blank
            // parsed title and an empty request title show the default header. The OK button takes
            // the first option's title, so Options must hold at least one entry.
            _dialogHost.DlpMatchesConfirmationDialog(new DlpMatchesData
            {
                Classifications = Enumerable.Empty<ClassificationModels.Classification>(),
                Matches = tagException.CapturedMatches.ToDlpMatches().ToDialogMatches(),
                InfoPanelData = new InformationControlData
                {
                    Icon = InformationControlIcon.Information,
                    Message = informationControlData.Message,
                    Title = string.IsNullOrWhiteSpace(informationControlData.Title)
                                    ? !string.IsNullOrEmpty(tagException.Details.Title)
                                          ? tagException.Details.Title
                                          : ObrabexFileReader["RequestTagDialogHeaderTitle"]
                                    : informationControlData.Title
                }
            }, tagException.Details.Options.First().Title, new DlpMatchesHandler(_dialogHost, () =>
            {
                cancelled = false;
                // Records the single offered option in the selection parameters for the caller.
                TagListBuilder.BuildSingleOptionResult(tagException.Details, parameters);
            }));

            return cancelled;
        }

        /// <summary>
        /// Notification only: no result is collected, and the handler has no callback, so OK and
        /// Cancel both just close.
        /// </summary>
        public void ShowDlpMatchesNotifyDialog(string content, ActiveDEMInfo activeDemInfo)
        {
            ShowWindow();

            var informationControlData = InformationControlDataBuilder.Build(content);

            _dialogHost.DlpMatchesNotifyDialog(new DlpMatchesData
            {
                Classifications = Enumerable.Empty<ClassificationModels.Classification>(),
                Matches = activeDemInfo.CapturedMatches.ToDlpMatches().ToDialogMatches(),
                InfoPanelData = new InformationControlData
                {
                    Icon = InformationControlIcon.Information,
                    Message = informationControlData.Message,
                    Title = string.IsNullOrWhiteSpace(informationControlData.Title)
                                    ? ObrabexFileReader["UnableToSendMessageTitle"]
                                    : informationControlData.Title
                }
            }, new DlpMatchesHandler(_dialogHost));
        }

        /// <summary>
        /// Same flow as the single-option confirmation, but the options are listed as
        /// classifications and the one the user picks drives the result.
        /// </summary>
        public bool ShowDlpMatchesWithOptionsConfirmationDialog(DEMSelectionParameters parameters, TagRequestException tagException)
        {
            ShowWindow();

            var cancelled = true;
            var informationControlData = InformationControlDataBuilder.Build(tagException.Details.Question);

            _dialogHost.DlpMatchesConfirmationDialog(new DlpMatchesData
            {
                Classifications = tagException.Details.Options.ToClassifications().ToDialogClassifications(),
                Matches = tagException.CapturedMatches.ToDlpMatches().ToDialogMatches(),
                InfoPanelData = new InformationControlData
                {
                    Icon = InformationControlIcon.Information,
                    Message = informationControlData.Message,
                    Title = string.IsNullOrWhiteSpace(informationControlData.Title)
                                    ? !string.IsNullOrEmpty(tagException.Details.Title)
                                          ? tagException.Details.Title
                                          : ObrabexFileReader["RequestTagDialogHeaderTitle"]
                                    : informationControlData.Title
                }
            }, new DlpMatchesWithClassificationHandler(_dialogHost, classification =>
            {
                cancelled = false;
                // Only the Id of the picked classification is carried into the item passed to the
                // result builder.
                TagListBuilder.BuildMultipleOptionResult(tagException.Details, parameters, new ControlLibraries.UserDialogs.Models.ClassificationItem { Id = classification.Id });
            }));

            return cancelled;
        }

        /// <summary>
        /// Built exactly like the classification dialog but shown through the host's encryption
        /// prompt view; returns true on cancel.
        /// </summary>
        public bool ShowEncryptionPrompt(SecurityLabelRequestException securityLabelException, DEMSelectionParameters parameters, ClassificationPolicy policy)
        {
            ShowWindow();

            var informationControlData = BuildSecurityLabelBasedInfoControl(securityLabelException);
            var classificationHandler = new ClassificationHandler(securityLabelException, parameters, policy, _dialogHost, informationControlData);

            _dialogHost.EncryptionPrompt(classificationHandler, classificationHandler);
            return classificationHandler.ShouldCancel;
        }

        public void ShowErrorDialog(string error, string title)
        {
            ShowWindow();

            // The error text becomes the panel message and the title becomes the panel title; OK
            // and Cancel both only close the dialog.
            var infoPanelData = new InformationControlData(InformationControlIcon.Error, error, title);
            var dialogData = new ErrorDialogData
            {
                Version = _clientVersion,
                InfoPanelData = infoPanelData
            };

            _dialogHost.ErrorDialog(dialogData, new ErrorDialogHandler(_dialogHost));
        }

        public void ShowMessageRestrictions(ISdxItemWrapper wrapper)
        {
            ShowWindow();

            var informationControlData = new InformationControlData
            (
                    InformationControlIcon.Information,
                    ObrabexFileReader["MessageRestrictionsLabelNote"],
                    ObrabexFileReader["MessageRestrictionsFormTitle"]
            );

            var dialogInfo = new MessageRestrictionsData
            {
                InfoPanelData = informationControlData,
                MessageRestriction = wrapper.ToMessageRestriction()
            };

            // The handler writes the edited restriction back to this wrapper on OK; Cancel leaves
            // it unchanged.
            _dialogHost.MessageRestrictions(dialogInfo, new MessageRestrictionsHandler(wrapper, _dialogHost));
        }

        public bool ShowMlaPasswordDialog(DEMSelectionParameters parameters, TagRequestException tagException)
        {
            ShowWindow();

            var cancelled = true;

            // The question text and its read-only flag both come from the same request question,
            // each through a new QuestionBuilder.
            _dialogHost.MlaPassword(new MlaPasswordData
            {
                InfoPanelData = new InformationControlData
                {
                    Icon = InformationControlIcon.Information,
                    Message = ObrabexFileReader["RequestTagPageLabelNote"],
                    Title = ObrabexFileReader["RequestTagDialogHeaderTitle"]
                },
                DefaultAnswer = tagException.Details.DefaultAnswer,
                Question = new QuestionBuilder().BuildQuestion(tagException.Details.Question),
                Hint = tagException.Details.Hint,
                ValidationPattern = tagException.Details.ValidationPattern,
                IsQuestionReadOnly = new QuestionBuilder().IsQuestionReadOnly(tagException.Details.Question),
                CapturedMatches = tagException.CapturedMatches.ToDlpMatches().ToDialogMatches()
            }, new MlaPasswordHandler(_dialogHost, questionAndAnswer =>
            {
                cancelled = false;
                // The question is taken from the dialog's result, not from the request, so an
                // editable question reaches the builder as the user left it.
                TagListBuilder.BuildQuestionAnsAnswerResult(tagException.Details,
                                                            parameters,
                                                            questionAndAnswer.Question,
                                                            questionAndAnswer.Answer);
            }));

            return cancelled;
        }

        public ActiveDEMElement ShowSelectMechanismDialog(ActiveDEMInfo activeInfo)
        {
            ShowWindow();

            // Throws only when no element is enabled and there is no message text. With text but
            // nothing enabled, the dialog still opens with an empty list.
            if (!activeInfo.Any(x => x.Enabled) && string.IsNullOrEmpty(activeInfo.MessageText))
            {
                throw new Exception(ObrabexFileReader["NoDemsFoundForMessage"]);
            }

            // Stays null unless OK is pressed, so a cancel returns null.
            ActiveDEMElement result = null;

            _dialogHost.SelectDemMechanism(new MechanismData
            {
                InfoPanelData = new InformationControlData
                {
                    Icon = InformationControlIcon.Information,
                    Message = DemMessageTokenizer.Tokenize(activeInfo.MessageText),
                    Title = ObrabexFileReader["DemWizardSelectDemPageTitle"]
                },
                Mechanisms = activeInfo.Where(x => x.Enabled).Select(x => new ClassificationModels.Mechanism
                {
                    Description = x.Mechanism.Description,
                    Id = x.Mechanism.Id,
                    Image = x.Mechanism.IconImage != null
                                  ? x.Mechanism.IconImage.ToBitmapSource()
                                  : Properties.Resources.message_restrictions.ConvertBitmap(),
                    Name = x.Mechanism.Name
                })
            }, new MechanismHandler(_dialogHost, dataExchangeMechanism =>
            {
                // The picked id is matched with Equals against all elements, enabled or not, and
                // the first match is returned.
                result = activeInfo.First(x => x.Mechanism.Id.Equals(dataExchangeMechanism.Id));
            }));

            return result;
        }

        public void ShowSendValidationPrompt(System.Collections.Generic.List<ClassificationModels.Confirm> confirms,
                                             System.ComponentModel.CancelEventArgs cancelEventArgs,
                                             string message)
        {
            ShowWindow();

            // An empty message falls back to a resource message. A blank title, reached by either
            // path, falls back to the sidebar title resource.
            var informationControlData = !string.IsNullOrEmpty(message)
                                                 ? InformationControlDataBuilder.Build(message)
                                                 : new InformationControlData{ Message = ObrabexFileReader["WpfTnpConfirmDialogMessage"] };

            if (string.IsNullOrWhiteSpace(informationControlData.Title))
            {
                informationControlData.Title = ObrabexFileReader["WpfRbpSideBarTitle"];
            }

            var handler = new ConfirmSendHandler(_dialogHost);
            _dialogHost.ConfirmSend(new ConfirmSendData(confirms, informationControlData), handler);
            // The send stays allowed only when the handler's Result is true; otherwise the
            // caller's event is cancelled.
            cancelEventArgs.Cancel = !handler.Result;
        }

        public bool ShowWarningDialog(string error, string title)
        {
            ShowWindow();

            // False unless OK is pressed; the callback ignores its argument and only sets this
            // flag.
            var shouldSend = false;

            var infoPanelData = new InformationControlData(InformationControlIcon.Error, error, title);

            _dialogHost.WarningDialog(infoPanelData, new WarningDialogHandler(_dialogHost, send =>
            {
                shouldSend = true;
            }));

            return shouldSend;
        }

        /// <summary>
        /// Same as the overload above, with the extra text handed to the host's warning view.
        /// </summary>
        public bool ShowWarningDialog(string error, string title, string confirmDialogText)
        {
            ShowWindow();

            var shouldSend = false;

            var infoPanelData = new InformationControlData(InformationControlIcon.Error, error, title);

            _dialogHost.WarningDialog(infoPanelData, new WarningDialogHandler(_dialogHost, send =>
            {
                shouldSend = true;
            }), confirmDialogText);

            return shouldSend;
        }

        private static InformationControlData BuildSecurityLabelBasedInfoControl(SecurityLabelRequestException securityLabelException)
        {
            // A null Details or an empty title gives an empty message under the default resource
            // title. Otherwise Subtitle becomes the message and Title the title.
            return string.IsNullOrEmpty(securityLabelException.Details?.Title)
                    ? new InformationControlData(InformationControlIcon.Information, string.Empty, ObrabexFileReader["GetSecurityLabelDefaultInfo"])
                    : new InformationControlData(InformationControlIcon.Information, securityLabelException.Details.Subtitle, securityLabelException.Details.Title);
        }

        private void ShowWindow()
        {
            // Hands the handle of Outlook's active window to the host before a dialog opens.
            _dialogHost.SetActiveWindow(new OutlookWin32Window(Globals.SwitchAddin.Application.ActiveWindow()).Handle);
        }
    }
}
