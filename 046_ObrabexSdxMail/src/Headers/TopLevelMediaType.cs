namespace Obrabex.Sdx.Mail.Headers
{
    /// <summary>
    /// For MIME headers, the top-level media type is the first token in the "type/subtype" construct.
    /// </summary>
    public enum TopLevelMediaType
    {
        /// <summary>The primary subtype indicates that the body contains data that belongs exclusively to a specific application.</summary>
        Application,
        /// <summary>The primary audio type indicates that the body contains time-based data that represents sound.</summary>
        Audio,
        /// <summary>The primary image type indicates that the body contains a displayable image.</summary>
        Image,
        /// <summary>The primary message type indicates that the body is itself a mail message.</summary>
        Message,
        /// <summary>The primary multipart type indicates that the body contains multiple, independent parts.</summary>
        Multipart,
        /// <summary>The primary text type indicates plain text material.</summary>
        Text,
        /// <summary>The primary video type indicates that the body contains a time-varying-picture image.</summary>
        Video,
        /// <summary>
        /// HTML content.
        /// </summary>
        Html = 7
    }
}
