namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator
{
    /// <summary>
    /// Prompting is the first member, so it is what an unset value holds.
    /// </summary>
    public enum SuppressionMode 
    {
        Prompting,
        Suppressed,
        Suppressing,
        // Names the receivers use, by order: not yet suppressed, suppressed for all, suppressed locally.
        NotSuppressed = Prompting,
        AllSuppressed = Suppressed,
        LocalSuppressed = Suppressing
    }
}
