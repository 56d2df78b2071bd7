/*
 * A notification response for any DialogMessage. The constructor keeps the source and copies its
 * correlation id, so the two stay paired.
 */
using MediatR;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Messages
{
    public sealed class RejectResponse : DialogResponse
        , INotification
    {
        public DialogMessage SourceMessage { get; }
        public RejectResponse(DialogMessage sourceMessage)
        {
            SourceMessage = sourceMessage;
            CorrelationId = sourceMessage.CorrelationId;
        }
    }
}
