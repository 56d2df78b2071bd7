/*
 * A notification response tied to a GeneralDisplayMessage. The constructor copies the source's
 * CorrelationId so the response matches its message.
 */
using MediatR;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Messages
{
    public sealed class ConfirmResponse : DialogResponse
        , INotification
    {
        public GeneralDisplayMessage SourceMessage { get; }
        public ConfirmResponse(GeneralDisplayMessage sourceMessage)
        {
            SourceMessage = sourceMessage;
            CorrelationId = SourceMessage.CorrelationId;
        }
    }
}
