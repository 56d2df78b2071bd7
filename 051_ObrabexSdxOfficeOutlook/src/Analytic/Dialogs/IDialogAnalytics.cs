/*
 * Dialog analytics contract for reporting what the user did with policy (DLP) dialogs and plain
 * dialogs. Policy dialog calls carry an opinion context id and DLP categories, and the accept
 * calls also carry tags and the user's choice. DialogAnalytics implements it by passing each call
 * to the current session's email journey.
 */
using System.Collections.Generic;

namespace Obrabex.Sdx.Office.Outlook.Analytic.Dialogs
{
    public interface IDialogAnalytics
    {
        void UserPolicyDialogCancelled(string message, string opinionContextId, IEnumerable<string> dlpCategories);

        void UserPolicyDialogAccepted(string message, string opinionContextId, IEnumerable<string> tags,
            IEnumerable<string> dlpCategories, string userChoice);

        void UserPolicyDialogAcceptedWithAnswer(string message, string opinionContextId, IEnumerable<string> tags,
            string answer, IEnumerable<string> dlpCategories, string userChoice);

        void UserPolicyDialogItemSelected(string opinionContextId, string selection);

        void SendAnalyticDialogSuppressionState(string suppressState);

        void UserPolicyDialogPresented(string message, string opinionContextId, IEnumerable<string> tags, IEnumerable<string> dlpCategories);

        void DialogPresented(string message);

        void DialogAccepted(string message);

        void DialogCancelled(string message);
    }
}
