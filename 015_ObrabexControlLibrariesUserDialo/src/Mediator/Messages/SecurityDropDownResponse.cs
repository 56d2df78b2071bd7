/*
 * A notification response carrying the selected drop-down item for a DlpSecurityMessage, with the
 * correlation id taken from the source.
 */
using MediatR;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Messages
{
    public class SecurityDropDownResponse : DialogResponse
        , INotification
    {
        /// <summary>
        /// Settable, but CorrelationId is copied only in the constructor, so assigning a different
        /// source later leaves the old id in place.
        /// </summary>
        public DlpSecurityMessage SourceMessage { get; set; }
        public string SelectedItemId { get; set; } = "";

        public SecurityDropDownResponse(DlpSecurityMessage securityMessage)
        {
            SourceMessage = securityMessage;
            CorrelationId = SourceMessage.CorrelationId;
        }
    }
}
