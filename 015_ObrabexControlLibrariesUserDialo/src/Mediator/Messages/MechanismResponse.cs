/*
 * A notification response to a DlpMechanismMessage. It copies the source's correlation id at
 * construction.
 */
using MediatR;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Messages
{
    public class MechanismResponse : DialogResponse
        , INotification
    {
        public DlpMechanismMessage SourceMessage { get; }
        /// <summary>
        /// Stays empty until a selected item id is assigned.
        /// </summary>
        public string SelectedItemId { get; set; } = "";

        public MechanismResponse(DlpMechanismMessage sourceMessage)
        {
            SourceMessage = sourceMessage;
            CorrelationId = sourceMessage.CorrelationId;
        }
    }
}
