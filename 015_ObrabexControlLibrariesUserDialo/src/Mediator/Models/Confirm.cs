namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Models
{
    /// <summary>
    /// One item listed in the send confirmation dialog. All fields default to empty strings, never
    /// null.
    /// </summary>
    public sealed class Confirm
    {
        /// <summary>
        /// Name of the content in the message being sent.
        /// </summary>
        public string Attachments { get; set; } = "";

        /// <summary>
        /// Subject line of the message being sent.
        /// </summary>
        public string Subject { get; set; } = "";

        /// <summary>
        /// List of email addresses that will be receiving the message being sent.
        /// </summary>
        public string Recipients { get; set; } = "";
    }
}
