/*
 * A notification response for any DialogMessage. The constructor copies the source's CorrelationId
 * so the two can be paired.
 */
using MediatR;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Messages
{
    public sealed class ErrorResponse : DialogResponse
        , INotification
    {
        public DialogMessage SourceMessage { get; }
        public ErrorResponse(DialogMessage sourceMessage)
        {
            SourceMessage = sourceMessage;
            CorrelationId = SourceMessage.CorrelationId;
        }
    }
}
