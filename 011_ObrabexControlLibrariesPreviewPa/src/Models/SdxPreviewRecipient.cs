namespace Obrabex.ControlLibraries.PreviewPane.Models
{
    /// <summary>
    /// A sender or recipient as the message view shows it.
    /// </summary>
    public sealed class SdxPreviewRecipient
    {
        public string DisplayName { get; set; }
        public string EmailAddress { get; set; }
    }
}
