/*
 * A notification response to a DlpSecurityMessage. The constructor stores the source and copies
 * its correlation id so receivers can match the pair.
 */
using MediatR;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Messages
{
    public class SecurityConfirmationResponse : DialogResponse
        , INotification
    {
        public DlpSecurityMessage SourceMessage { get; }
        public SecurityConfirmationResponse(DlpSecurityMessage securityMessage)
        {
            SourceMessage = securityMessage;
            CorrelationId = SourceMessage.CorrelationId;
        }
    }
}
