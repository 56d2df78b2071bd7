/*
 * Records acceptance of a question dialog. The request tag name decides which acceptance event is
 * sent: one that carries the user's answer, or one without it.
 */
using System.Threading;
using System.Threading.Tasks;
using Obrabex.Sdx.Office.Outlook.Analytic.Dialogs;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
using MediatR;
using System.Linq;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners.AnalyticsListeners
{
    internal sealed class AnalyticsQuestionReceiver : INotificationHandler<QuestionResponse>
    {
        private readonly IDialogAnalytics _dialogAnalytics;
        private readonly ITagComparator _tagComparator;

        public AnalyticsQuestionReceiver(IDialogAnalytics dialogAnalytics, ITagComparator tagComparator)
        {
            _dialogAnalytics = dialogAnalytics;
            _tagComparator = tagComparator;
        }


        public Task Handle(QuestionResponse notification, CancellationToken cancellationToken)
        {
            // When the tag comparator reports that the request tag matches a logging tag, the
            // answer is recorded. Otherwise the answer is left out of the analytics.
            if (_tagComparator.AnyRequestTagMatchLoggingTags(notification.SourceMessage.RequestTag.TagName))
            {
                // Same arguments as the plain acceptance, plus notification.Answer placed before
                // the match categories.
                _dialogAnalytics.UserPolicyDialogAcceptedWithAnswer(
                    notification.SourceMessage.InfoPanel.Message,
                    notification.SourceMessage.CorrelationId.ToString(),
                    notification.SourceMessage.Tags,
                    notification.Answer,
                    notification.SourceMessage.Matches.Select(e => e.LocalisedCategory),
                    notification.SourceMessage.Buttons.OkButton.Text);
            }
            else
            {
                // Sends no answer text, only message, correlation id, tags, categories and the OK
                // button text.
                _dialogAnalytics.UserPolicyDialogAccepted(
                    notification.SourceMessage.InfoPanel.Message,
                    notification.SourceMessage.CorrelationId.ToString(),
                    notification.SourceMessage.Tags,
                    notification.SourceMessage.Matches.Select(e => e.LocalisedCategory),
                    notification.SourceMessage.Buttons.OkButton.Text);
            }

            return Task.FromResult(true);
        }
    }
}
