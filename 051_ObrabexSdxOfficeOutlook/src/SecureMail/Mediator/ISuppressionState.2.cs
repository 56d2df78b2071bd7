namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator
{
    /// <summary>
    /// Prompting is the first member, so it is what an unset value holds.
    /// </summary>
    public enum SuppressionMode 
    {
        Prompting,
        Suppressed,
        Suppressing
    }
}
