/*
 * A MediatR notification that wraps a DlpQuestionMessage, stored by the constructor in a read-only
 * property.
 */
using MediatR;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Messages.Analytics
{
    public sealed class QuestionDialogPresentedMessage : INotification
    {
        public DlpQuestionMessage SourceMessage { get; }
        public QuestionDialogPresentedMessage(DlpQuestionMessage sourceMessage)
        {
            SourceMessage = sourceMessage;
        }
    }
}
