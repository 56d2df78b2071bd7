/*
 * Declares the dialogs raised while a message is handled: classification and encryption prompts,
 * DLP match confirmations and notices, an MLA password prompt, mechanism selection, send
 * validation, warnings and errors. Several take the triggering exception together with the
 * DEMSelectionParameters and policy in force, and most return a bool the caller acts on.
 */
using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;
using System.Collections.Generic;
using System.ComponentModel;
using Obrabex.ControlLibraries.DialogViews.Models;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Office.Outlook.Wrappers;
using Obrabex.Sdx.PackageProcessor;

namespace Obrabex.Sdx.Office.Outlook.Dialogs
{
    internal interface IDialogService
    {
        bool ShowClassificationDialog(SecurityLabelRequestException securityLabelException, DEMSelectionParameters parameters, ClassificationPolicy policy);

        bool ShowDlpMatchesConfirmationDialog(DEMSelectionParameters parameters, TagRequestException tagException);

        void ShowDlpMatchesNotifyDialog(string content, ActiveDEMInfo activeDemInfo);

        bool ShowDlpMatchesWithOptionsConfirmationDialog(DEMSelectionParameters parameters, TagRequestException tagException);

        bool ShowEncryptionPrompt(SecurityLabelRequestException securityLabelException, DEMSelectionParameters parameters, ClassificationPolicy policy);

        void ShowErrorDialog(string error, string title);

        void ShowMessageRestrictions(ISdxItemWrapper wrapper);

        bool ShowMlaPasswordDialog(DEMSelectionParameters parameters, TagRequestException tagException);

        ActiveDEMElement ShowSelectMechanismDialog(ActiveDEMInfo activeInfo);

        /// <summary>
        /// Returns nothing, so any outcome can reach the caller only through the passed
        /// CancelEventArgs or the confirm list.
        /// </summary>
        void ShowSendValidationPrompt(List<Confirm> confirms, CancelEventArgs cancelEventArgs, string message);

        bool ShowWarningDialog(string warning, string title);

        /// <summary>
        /// Overload that adds a confirmDialogText argument to the warning and title.
        /// </summary>
        bool ShowWarningDialog(string warning, string title, string confirmDialogText);

        void EnsurePromptVisible();
    }
}
