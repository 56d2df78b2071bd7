/*
 * A notification response to a SendValidationMessage. The constructor keeps the source and takes
 * its correlation id so the response can be paired with it.
 */
using MediatR;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Messages
{
    public sealed class SendValidationResponse : DialogResponse 
        , INotification
    {
        public SendValidationMessage SourceMessage { get;  }
        public SendValidationResponse(SendValidationMessage sourceMessage)
        {
            SourceMessage = sourceMessage;
            CorrelationId = SourceMessage.CorrelationId;
        }
    }
}
