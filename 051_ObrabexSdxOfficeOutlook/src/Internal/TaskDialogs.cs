/*
 * Builds and shows WPF task dialogs over Outlook's active window. SignInUser assembles
 * command-link buttons and shows the dialog modally. While it is open, a background task polls the
 * session, so a sign-in completed elsewhere closes the dialog as if Sign in now had been chosen;
 * the chosen button id then decides the result. CreateMessageWithCustomButtons only builds a
 * dialog and its view model, and the caller shows it and reads the result from the view model. The
 * ShowMessage overloads show plain dialogs with common buttons.
 */
using CommonServiceLocator;
using Obrabex.ControlLibraries.Authentication.Services;
using Obrabex.ControlLibraries.DynamicTextControl;
using Obrabex.ControlLibraries.SecureMail;
using Obrabex.ControlLibraries.SecureMail.Windows;
using Obrabex.Libraries.SessionManagement;
using Obrabex.Libraries.SessionRequirements.Shared;
using Obrabex.Sdx.ClientServer.CommonData;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using Obrabex.Sdx.Office.Outlook.SecureMail;
using Microsoft.Office.Interop.Outlook;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Obrabex.Sdx.Office.Outlook.Internal
{
    static class TaskDialogs
    {
        /// <summary>
        /// Button ids that the dialog reports back through the view model result. The switch in
        /// SignInUser maps them to outcomes, so they must stay distinct.
        /// </summary>
        private const int ButtonId_SignInNow = 100;
        private const int ButtonId_RegisterForSwitchAccount = 101;
        private const int ButtonId_DisableSwitchForMessage = 102;

        public static IServiceLocator ServiceLocator { get; set; }

        public static SignInUserResult SignInUser(bool allowAnonymousSend, IEsiSession session, ISsoFactory ssoFactory)
        {
            int? taskDialogResult;

            var outlookWindow = new OutlookWin32Window(Globals.SwitchAddin.Application.ActiveWindow());
            // Sign in now always comes first. The register button is added only when SSO is off,
            // and the disable option always comes last.
            var items = new ObservableCollection<TaskDialogButton> { new TaskDialogButton(ButtonId_SignInNow) { Text = FileReaderCache.ObrabexFileReader["SignInNow"] } };

            if (ShouldShowRegisterButton(ssoFactory))
            {
                items.Add(new TaskDialogButton(ButtonId_RegisterForSwitchAccount) { Text = FileReaderCache.ObrabexFileReader["RegisterForSwitchAccount"] });
            }

            items.Add(new TaskDialogButton(ButtonId_DisableSwitchForMessage) { Text = FileReaderCache.ObrabexFileReader["DisableSwitchForThisMessage"] });

            // Command links keep the given order, so the buttons appear in the order they were
            // added.
            var (taskDialog, vm) = CreateMessageWithCustomButtons(TaskDialogIcon.Warning, FileReaderCache.ObrabexFileReader["SignInRequired"], FileReaderCache.ObrabexFileReader["MustBeSignedInToContinue"], items, useCommandLinks: true);
            taskDialogResult = null;

            // Loaded fires on the UI thread, and the polling runs on a separate task so the modal
            // dialog stays responsive. The task checks sign-in every 300 ms while the dialog is
            // visible and keeps any result already set. It closes the dialog through its
            // Dispatcher because Close must run on the UI thread.
            void OnTaskDialogOnLoaded(object s, RoutedEventArgs e)
            {
                Globals.SwitchAddin.Trace(AddinEventIds.GenericVerbose1, $"taskDialog loaded");
                Task.Factory.StartNew(() =>
                {
                    while (taskDialog.IsVisible)
                    {
                        Globals.SwitchAddin.Trace(AddinEventIds.GenericVerbose1, $"taskDialog is still visible");
                        if (!session.SessionStatus().IsSignedIn)
                        {
                            Globals.SwitchAddin.Trace(AddinEventIds.GenericVerbose1, $"session.SessionStatus().IsSignedIn == false");
                            Thread.Sleep(300);
                            continue;
                        }
                        Globals.SwitchAddin.Trace(AddinEventIds.GenericVerbose1, $"session.SessionStatus().IsSignedIn == true");
                        // A result already recorded is kept; otherwise a sign-in seen by polling
                        // counts as choosing Sign in now.
                        taskDialogResult = taskDialogResult == null ? ButtonId_SignInNow : taskDialogResult;

                        taskDialog.Dispatcher.Invoke(() => taskDialog.Close());
                        return;
                    }
                });
            }

            taskDialog.Loaded += OnTaskDialogOnLoaded;
            taskDialog.ShowDialog(outlookWindow.Handle);

            // A result set by the polling task takes precedence over the button clicked in the
            // dialog.
            taskDialogResult = taskDialogResult ?? vm.TaskDialogResult;
            Globals.SwitchAddin.Trace(AddinEventIds.GenericVerbose1, $"taskDialogResult.Value = {taskDialogResult.Value}");
            switch (taskDialogResult.Value)
            {
                // After the authentication flow, only a signed-in session returns Continue;
                // otherwise control falls through to the shared return at the end.
                case ButtonId_SignInNow:
                    session.Perform().AuthenticationAndWait();
                    if (session.SessionStatus().IsSignedIn)
                        return SignInUserResult.Continue;
                    break;
                case ButtonId_RegisterForSwitchAccount:
                    SignInDialogActions.OpenRegister();
                    return SignInUserResult.Register;
            }

            // Reached for the disable button, a failed sign-in or any other result. Returns
            // DisabledForItem when anonymous sending is allowed, and Cancel otherwise.
            return allowAnonymousSend ? SignInUserResult.DisabledForItem : SignInUserResult.Cancel;
        }

        private static bool ShouldShowRegisterButton(ISsoFactory ssoFactory)
        {
            // The register button appears only when the SSO configuration mode is None.
            return ssoFactory.SsoConfiguration().Mode == ClientSsoMode.None;
        }

        public static bool ShowErrorMessage(string title, string message, TaskDialogCommonButtons buttons)
        {
            return ShowMessage(TaskDialogIcon.Error, title, message, buttons);
        }

        public static bool ShowMessage(TaskDialogIcon icon, string title, string message, TaskDialogCommonButtons buttons)
        {
            var outlookWindow = new OutlookWin32Window(Globals.SwitchAddin.Application.ActiveWindow());
            return ShowMessage(icon, title, message, outlookWindow.Handle, buttons);
        }

        public static bool ShowMessage(TaskDialogIcon icon, string instruction, string message, IntPtr parent, TaskDialogCommonButtons buttons = TaskDialogCommonButtons.Ok)
        {
            var viewModel = new TaskDialogViewModel
            {
                HeaderIcon = icon,
                MainInstruction = instruction,
                Content = message,
                CommonButtons = buttons
            };
            var taskDialog = new TaskDialog
            {
                DataContext = viewModel
            };
            var taskDialogResult = taskDialog.ShowDialog(parent);


            // A null dialog result is reported as false.
            return taskDialogResult.GetValueOrDefault();
        }

        public static (TaskDialog taskDialog, TaskDialogViewModel vm) CreateMessageWithCustomButtons(TaskDialogIcon icon, string instruction, string message, ObservableCollection<TaskDialogButton> buttons, string footer = null, bool showClientVersion = false, string checkboxText = null, bool useCommandLinks = false, bool showProgress = false, double progressPercentage = 0, bool isChecked = false)
        {
            var taskDialog = new TaskDialog();
            // Plain buttons are stored as CustomButtons in reverse of the given order, while
            // command links keep it: [A, B, C] becomes [C, B, A] unless useCommandLinks is true.
            var reversed = useCommandLinks ? buttons.ToArray() : buttons.Reverse().ToArray();
            var viewModel = new TaskDialogViewModel
            {
                HeaderIcon = icon,
                MainInstruction = instruction,
                Content = message,
                ExtraInfo = footer,
                VerificationText = checkboxText,
                UseCommandLinks = useCommandLinks,
                ShowProgress = showProgress,
                ProgressPercentage = progressPercentage,
                ShowClientVersion = showClientVersion,
                Version = Utilities.GetAddinVersion(),
                Checked = isChecked,
                CustomButtons = reversed
            };
            // The dialog is returned without being shown; callers show it and then read
            // vm.TaskDialogResult, as SignInUser does.
            taskDialog.DataContext = viewModel;

            return (taskDialog, viewModel);
        }
    }
}
