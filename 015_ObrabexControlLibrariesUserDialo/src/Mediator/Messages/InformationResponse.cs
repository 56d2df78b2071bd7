/*
 * A notification response tied to a DlpInformationMessage. The constructor stores the source and
 * takes its CorrelationId, so handlers can match the response to the request.
 */
using MediatR;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Messages
{
    public sealed class InformationResponse : DialogResponse
        , INotification
    {
        public DlpInformationMessage SourceMessage { get; }
        public InformationResponse(DlpInformationMessage sourceMessage)
        {
            SourceMessage = sourceMessage;
            CorrelationId = sourceMessage.CorrelationId;
        }
    }
}
