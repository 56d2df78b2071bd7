namespace Obrabex.ControlLibraries.PreviewPane.Models
{
    /// <summary>
    /// An attachment of the message view; NodeId is its node in the package.
    /// </summary>
    public sealed class SdxPreviewAttachment
    {
        public uint NodeId { get; set; }
        public string FileName { get; set; }
        public string Type { get; set; }
        public double FileSize { get; set; }
        public LftState State { get; set; }
    }
}
