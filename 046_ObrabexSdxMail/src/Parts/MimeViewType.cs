namespace Obrabex.Sdx.Mail.Parts
{
    /// <summary>
    /// flags for types of MIME view
    /// </summary>
    public enum MimeViewType
    {
        /// <summary>
        /// text/plain
        /// </summary>
        PlainText,
        /// <summary>
        /// text/html
        /// </summary>
        Html,
        /// <summary>
        /// text/calendar (iCalendar)
        /// </summary>
        Calendar,
        /// <summary>
        /// application/ms-tnef (Transport Neutral Encapsulation Format)
        /// <para/>
        /// AKA winmail.dat
        /// </summary>
        Tnef,
        /// <summary>
        /// other/unknown alternative view, e.g. text/rtf
        /// </summary>
        Other
    }
}
