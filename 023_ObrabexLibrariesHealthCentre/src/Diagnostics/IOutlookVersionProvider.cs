namespace Obrabex.Libraries.HealthCentre.Diagnostics
{
    /// <summary>
    /// Outlook Version Provider interface.
    /// </summary>
    public interface IOutlookVersionProvider
    {
        /// <summary>
        /// Gets the installed outlook version.
        /// </summary>
        /// <returns>Outlook version.</returns>
        System.Version GetOutlookVersion();
    }
}
