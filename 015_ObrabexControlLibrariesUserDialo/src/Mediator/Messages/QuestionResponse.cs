/*
 * A notification response to a DlpQuestionMessage that takes the source's correlation id at
 * construction.
 */
using Obrabex.ControlLibraries.UserDialogs.Mediator.Models;
using MediatR;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Messages
{
    public sealed class QuestionResponse : DialogResponse
        , INotification
    {
        public DlpQuestionMessage SourceMessage { get; }
        /// <summary>
        /// Question, Answer and RequestTag are not filled from the source message. They start null,
        /// and IncludeQuestion starts false, until the sender sets them.
        /// </summary>
        public string Question { get; set; }
        public string Answer { get; set; }
        public bool IncludeQuestion { get; set; }
        public RequestTag RequestTag { get; set; }

        public QuestionResponse(DlpQuestionMessage sourceMessage)
        {
            SourceMessage = sourceMessage;
            CorrelationId = SourceMessage.CorrelationId;
        }
    }
}
