namespace Obrabex.ControlLibraries.DialogViews.Data
{
    /// <summary>
    /// Any value that is not listed here is shown with the information icon.
    /// </summary>
    public enum InformationControlIcon
    {
        /// <summary>
        /// Information Icon
        /// </summary>
        Information,

        /// <summary>
        /// Error Icon
        /// </summary>
        Error,

        /// <summary>
        /// Warning Icon
        /// </summary>
        Warning,

        /// <summary>
        /// Question Icon
        /// </summary>
        Question,

        /// <summary>
        /// Tick Icon
        /// </summary>
        Tick
    }
}
