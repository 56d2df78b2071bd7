/*
 * A notification response to a DlpTagRequestMessage with no extra data. The constructor stores the
 * source and copies its correlation id for pairing.
 */
using MediatR;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Messages
{
    public sealed class TagRequestMatchesConfirmationResponse : DialogResponse
        , INotification
    {
        public DlpTagRequestMessage SourceMessage { get; }

        public TagRequestMatchesConfirmationResponse(DlpTagRequestMessage sourceMessage)
        {
            SourceMessage = sourceMessage;
            CorrelationId = sourceMessage.CorrelationId;
        }
    }
}
