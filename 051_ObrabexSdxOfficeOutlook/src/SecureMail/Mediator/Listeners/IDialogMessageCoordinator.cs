/*
 * Contract for user-facing dialogs, which show confirmations, warnings, errors, faults, message
 * restrictions, send-validation prompts and an Outlook toggle warning.
 */
using Obrabex.ControlLibraries.SecureMail;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Models;
using Obrabex.Libraries.Core;
using Obrabex.Sdx.Office.Outlook.Internal;
using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;
using Redemption;
using System.Collections.Generic;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners
{
    internal interface IDialogMessageCoordinator
    {
        /// <summary>
        /// Only ShowConfirmation takes custom button text. It, ShowWarning and
        /// ShowSendValidationPrompt return a bool, while both ShowError overloads return nothing.
        /// </summary>
        bool ShowConfirmation(string title, string warning, string buttonText);
        bool ShowWarning(string title, string warning);
        void ShowError(string title, string error);
        void ShowError(string title, System.Exception exception);
        void ShowFault(Fault fault);
        void ShowMessageRestrictions(ISdxItemWrapper wrapper);
        bool ShowSendValidationPrompt(IEnumerable<Confirm> confirms, string message);
        void ShowOutlookToggleWarning();
    }
}
