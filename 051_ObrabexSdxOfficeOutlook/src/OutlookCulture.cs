namespace Obrabex.Sdx.Office.Outlook
{
    using System.Globalization;
    using System.Threading;

    /// <summary>
    /// Static initializers run once, on first access to the class, so these hold the culture of
    /// whichever thread touches the class first.
    /// </summary>
    internal static class OutlookCulture
    {
        /// <summary>
        /// The culture captured at startup.
        /// </summary>
        public static CultureInfo CurrentCulture { get; } = Thread.CurrentThread.CurrentCulture;

        /// <summary>
        /// The UI culture captured at startup.
        /// </summary>
        public static CultureInfo CurrentUICulture { get; } = Thread.CurrentThread.CurrentUICulture;
    }
}
