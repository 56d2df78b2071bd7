/*
 * Builds DEM info from a mechanism the user picks in a dialog, falling back to an error or
 * DLP-matches notice when no element is enabled. GenerateDemInfo runs the selection either through
 * the progress wrapper's Send callback or directly. GetUserSelection gets its dialogs from the
 * static ServiceLocator, so that locator must be assigned before any selection happens. ParseIcon
 * splits an optional icon prefix off the policy message text.
 */
using DemInfo = Obrabex.Sdx.Office.Outlook.DataContracts.DemInfo;
using System;
using System.Linq;
using Obrabex.ControlLibraries.SecureMail.Windows;
using Obrabex.ControlLibraries.DynamicTextControl;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Office.Outlook.Dialogs;
using Obrabex.Sdx.Office.Outlook.Legacy;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Dem
{
    /// <summary>
    /// Data for an "User selection" <see cref="ActiveDEMElement"/>
    /// </summary>
    internal sealed class UserSelectionDemInfo : SelectionDemInfo
    {
        /// <summary>
        /// ServiceLocator to use through out the selection process
        /// </summary>
        public static CommonServiceLocator.IServiceLocator ServiceLocator { get; set; }

        public UserSelectionDemInfo(ActiveDEMInfo activeInfo, ActiveDEMElement activeDemElement)
            :base(activeInfo, activeDemElement)
        {
        }

        public override DemInfo GenerateDemInfo(ProgressDialogWrapper<ProgressForm> progress = null)
        {
            // Stays null when the user makes no selection, so callers get null rather than an info
            // object.
            DemInfo demInfo = null;
            if (progress != null)
            {
                // The dialog runs inside the wrapper's callback, and its result reaches this
                // method only through the captured demInfo variable.
                progress.Send(c =>
                {
                    ActiveDEMElement demElement = GetUserSelection(ActiveInfo, progress);
                    if (demElement != null)
                    {
                        // WizardWasShown is set on both paths because a dialog was always involved
                        // when a selection comes back.
                        demInfo = new DemInfo(ActiveInfo, demElement.Mechanism)
                        {
                            WizardWasShown = true
                        };
                    }
                });
            }
            else
            {
                var demElement = GetUserSelection(ActiveInfo);
                if (demElement != null)
                {
                    return new DemInfo(ActiveInfo, demElement.Mechanism)
                    {
                        WizardWasShown = true
                    };
                }
            }

            return demInfo;
        }

        /// <summary>
        /// Show the required dialog depending on what selection the user is allowed to make.
        /// </summary>
        /// <param name="activeInfo">Dem info</param>
        /// <param name="progress">Optional progress dialog</param>
        /// <returns>Selected <see cref="ActiveDEMElement"/></returns>
        private static ActiveDEMElement GetUserSelection(ActiveDEMInfo activeInfo,
            ProgressDialogWrapper<ProgressForm> progress = null)
        {
            // Throws if ServiceLocator was never assigned, since the static property has no
            // default.
            var dialogService = ServiceLocator.GetInstance<IDialogService>();
            // The notice path is taken only when no element is enabled and the wizard is not
            // skipped; with SkipWizard set, the mechanism dialog is shown even if nothing is
            // enabled.
            if (!activeInfo.Any(x => x.Enabled) && !activeInfo.SkipWizard)
            {
                string message;
                // Only the content output is used here; the icon return value is discarded.
                ParseIcon(activeInfo.MessageText, out message);
                var matches = activeInfo.CapturedMatches;
                // Without captured DLP matches there is nothing to list, so a plain error dialog
                // with a localized title is shown instead.
                if (matches == null || !matches.Any())
                {
                    dialogService.ShowErrorDialog(message,
                        FileReaderCache.ObrabexFileReader["UnableToSendMessageTitle"]);
                }
                else
                {
                    dialogService.ShowDlpMatchesNotifyDialog(message, activeInfo);
                }

                // Returning null tells GenerateDemInfo that no mechanism was chosen.
                return null;
            }

            return dialogService.ShowSelectMechanismDialog(activeInfo);
        }

        /// <summary>
        /// Parse out the icon to use and the message content to be displayed
        /// </summary>
        /// <param name="message">Message with the icon specifier at the beginning</param>
        /// <param name="content">Trimmed message string after split from the icon type part</param>
        /// <returns>Task dialog icon type to be displayed</returns>
        public static Obrabex.ControlLibraries.SecureMail.Windows.TaskDialogIcon ParseIcon(string message,
            out string content)
        {
            // Splits at the first colon only, so "Warning: a:b" yields "Warning" and " a:b".
            var messageSplit = message?.Split(new[] { ':' }, 2);
            if (messageSplit == null)
            {
                content = FileReaderCache.ObrabexFileReader["NoDemsFoundForMessage"];
                return TaskDialogIcon.Information;
            }

            DemTaskDialogIcon iconType;
            // The case-insensitive parse means "warning: Cannot send" yields content "Cannot send"
            // and the Warning icon.
            if (Enum.TryParse(messageSplit[0], true, out iconType))
            {
                // With a recognized prefix and no colon, such as "Error", the localized fallback
                // text replaces the content.
                content = messageSplit.Length > 1
                    ? messageSplit[1].Trim()
                    : FileReaderCache.ObrabexFileReader["NoDemsFoundForMessage"];
            }
            else
            {
                // An unrecognized prefix is treated as ordinary text: "Hello" becomes content
                // "Hello", while "Note:" has an empty tail and gets the fallback text.
                content = messageSplit.Length > 1
                    ? (string.IsNullOrEmpty(messageSplit[1])
                        ? FileReaderCache.ObrabexFileReader["NoDemsFoundForMessage"]
                        : messageSplit[1].Trim())
                    : messageSplit[0].Trim();
            }

            // When the parse failed, iconType holds the enum's default value, and that value alone
            // decides the icon.
            switch (iconType)
            {
                case DemTaskDialogIcon.Error:
                    return TaskDialogIcon.Error;
                case DemTaskDialogIcon.Warning:
                    return TaskDialogIcon.Warning;
                case DemTaskDialogIcon.Question:
                    return TaskDialogIcon.Question;
                // Any value other than Error, Warning or Question maps to Information.
                default:
                    return TaskDialogIcon.Information;
            }
        }
    }
}
