namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Models
{
    /// <summary>
    /// Title and body text shown at the top of a dialog.
    /// </summary>
    public sealed class InfoPanel
    {
        /// <summary>
        /// Text of the info panel.
        /// </summary>
        public string Message { get; set; } = "";

        /// <summary>
        /// Title of the info panel.
        /// </summary>
        public string Title { get; set; } = "";

        /// <summary>
        /// Set by the common builder to true only when Message is non-empty.
        /// </summary>
        public bool ShowMessage { get; set; }
    }
}
