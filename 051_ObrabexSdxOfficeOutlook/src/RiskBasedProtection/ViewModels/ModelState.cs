namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.ViewModels
{
    /// <summary>
    /// Load states a risk based protection view model passes through, in order.
    /// </summary>
    internal enum ModelState
    {
        /// <summary>
        /// The view model has been initlialized but not loaded with data yet.
        /// </summary>
        Initialized,

        /// <summary>
        /// The view model has been requested to load data.
        /// </summary>
        Loading,

        /// <summary>
        /// Enough data has been loaded to represent the risk based protection results.
        /// </summary>
        Loaded
    }
}
