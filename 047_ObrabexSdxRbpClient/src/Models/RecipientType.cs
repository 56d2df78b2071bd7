namespace Obrabex.Sdx.Rbp.Client.Models
{
    /// <summary>
    /// The numbers match Outlook's recipient types.
    /// </summary>
    public enum RecipientType
    {
        Unknown = 0,
        To = 1,
        Cc = 2,
        Bcc = 3
    }
}
