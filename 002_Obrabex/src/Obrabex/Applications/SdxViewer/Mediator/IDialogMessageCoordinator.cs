namespace Obrabex.Applications.SdxViewer.Mediator
{
    /// <summary>
    /// Provides join like coordination of messages aimed at showing a single message dialog.
    /// </summary>
    internal interface IDialogMessageCoordinator
    {
        /// <summary>
        /// Shows the error.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="description">The description.</param>
        void ShowError(string title, string description);

        /// <summary>
        /// Shows the warning.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="description">The description.</param>
        /// <returns>True user told is okay to proceed otherwise false</returns>
        bool ShowWarning(string title, string description);
    }
}
