namespace Obrabex.ControlLibraries.PreviewPane.Models
{
    /// <summary>State of a message in the message view.</summary>
    public enum MessageState
    {
        Default,
        Processing,
        Faulty,
        Unknown
    }

    /// <summary>Download state of a large-file-transfer attachment; None has no progress to show.</summary>
    public enum LftState
    {
        None,
        Downloading,
        Downloaded,
        Error,
        // Names the Outlook add-in uses: a cancelled download is Available again, a failed one is Error.
        Available = None,
        Failed = Error
    }
}
