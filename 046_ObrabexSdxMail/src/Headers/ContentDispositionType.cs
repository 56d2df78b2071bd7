namespace Obrabex.Sdx.Mail.Headers
{
    /// <summary>
    /// Content type for <see cref="ContentDispositionHeader"/> 
    /// </summary>
    public enum ContentDispositionType
    {
        /// <summary>
        /// Intended to be inline with the part to which they are attached.
        /// </summary>
        Inline,
        /// <summary>
        /// Indicates that a MIME body part should be presented as an attachment, and not interpreted in-line.
        /// </summary>
        Attachment
    }
}
