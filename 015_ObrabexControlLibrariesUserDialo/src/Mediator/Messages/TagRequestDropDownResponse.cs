/*
 * A notification response to a DlpTagRequestMessage that holds the selected item id, empty until
 * set. The correlation id is copied from the source during construction.
 */
using MediatR;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Messages
{
    public sealed class TagRequestDropDownResponse : DialogResponse
        , INotification
    {
        public DlpTagRequestMessage SourceMessage { get; }
        public string SelectedItemId { get; set; } = "";

        public TagRequestDropDownResponse(DlpTagRequestMessage sourceMessage)
        {
            SourceMessage = sourceMessage;
            CorrelationId = sourceMessage.CorrelationId;
        }
    }
}
