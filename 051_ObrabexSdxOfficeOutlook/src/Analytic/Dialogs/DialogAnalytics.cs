/*
 * Forwards each dialog analytics call to the journey returned by AnalyticsContext.SessionEntry().
 * The class keeps no reference to that journey and looks it up again on every call, so each event
 * goes to whichever entry is current at that moment. Most methods map one to one onto an
 * IEmailJourney event under a different name: a cancelled policy dialog becomes DlpDialogCancel,
 * and a presented one becomes DlpDialogDisplayed.
 */
using System.Collections.Generic;
using Obrabex.Sdx.Office.Outlook.Analytic.Context;

namespace Obrabex.Sdx.Office.Outlook.Analytic.Dialogs
{
    internal sealed class DialogAnalytics : IDialogAnalytics
    {
        /// <summary>
        /// A cancel passes no tags and no user choice, unlike the accepted variants below.
        /// </summary>
        public void UserPolicyDialogCancelled(string message, string opinionContextId, IEnumerable<string> dlpCategories)
        {
            AnalyticsContext.SessionEntry().DlpDialogCancel(message, opinionContextId, dlpCategories);
        }

        public void UserPolicyDialogAccepted(string message, string opinionContextId, IEnumerable<string> tags,
            IEnumerable<string> dlpCategories, string userChoice)
        {
            AnalyticsContext.SessionEntry().DlpDialogAccepted(message, opinionContextId, tags, dlpCategories, userChoice);
        }

        /// <summary>
        /// Same as UserPolicyDialogAccepted, except that the answer string is passed as well and
        /// the call routes to DlpDialogAcceptedWithAnswer.
        /// </summary>
        public void UserPolicyDialogAcceptedWithAnswer(string message, string opinionContextId, IEnumerable<string> tags,
            string answer, IEnumerable<string> dlpCategories, string userChoice)
        {
            AnalyticsContext.SessionEntry().DlpDialogAcceptedWithAnswer(message, opinionContextId, tags, answer, dlpCategories, userChoice);
        }

        /// <summary>
        /// Reports a drop-down change while the policy dialog is still open, keyed only by the
        /// opinion context id.
        /// </summary>
        public void UserPolicyDialogItemSelected(string opinionContextId, string selection)
        {
            AnalyticsContext.SessionEntry().DlpDialogDropDownSelection(opinionContextId, selection);
        }

        /// <summary>
        /// Calls the journey method DialogSuppressionState, passing suppressState straight through.
        /// </summary>
        public void SendAnalyticDialogSuppressionState(string suppressState)
        {
            AnalyticsContext.SessionEntry().DialogSuppressionState(suppressState);
        }

        public void UserPolicyDialogPresented(string message, string opinionContextId, IEnumerable<string> tags, IEnumerable<string> dlpCategories)
        {
            AnalyticsContext.SessionEntry().DlpDialogDisplayed(message, opinionContextId, tags, dlpCategories);
        }

        /// <summary>
        /// These three methods carry only a message and go to the non-DLP dialog events rather than
        /// the Dlp ones.
        /// </summary>
        public void DialogPresented(string message)
        {
            AnalyticsContext.SessionEntry().DialogDisplayed(message);
        }

        public void DialogAccepted(string message)
        {
            AnalyticsContext.SessionEntry().DialogAccepted(message);
        }

        public void DialogCancelled(string message)
        {
            AnalyticsContext.SessionEntry().DialogCancel(message);
        }
    }
}
