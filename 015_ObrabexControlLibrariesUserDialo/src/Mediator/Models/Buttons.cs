/*
 * Groups the four dialog buttons with a visibility flag for each; every button starts with empty
 * text and every flag starts false.
 */
namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Models
{
    public sealed class Buttons
    {
        public Button OkButton { get; set; } = new Button();
        public Button CancelButton { get; set; } = new Button();
        public Button ConfirmButton { get; set; } = new Button();
        public Button RejectButton { get; set; } = new Button();

        /// <summary>
        /// Nothing here links the flags to the Text values; DialogCommonMessageBuilder.Build sets
        /// them.
        /// </summary>
        public bool ShowOk { get; set; }

        public bool ShowCancel { get; set; }

        public bool ShowConfirm { get; set; }

        public bool ShowReject { get; set; }
    }
}
