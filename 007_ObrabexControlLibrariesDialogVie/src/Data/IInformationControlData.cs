namespace Obrabex.ControlLibraries.DialogViews.Data
{
    /// <summary>
    /// When both the title and the message are null or whitespace, the information control hides
    /// itself.
    /// </summary>
    public interface IInformationControlData
    {
        #region Properties

        /// <summary>
        /// The icon to display
        /// </summary>
        InformationControlIcon Icon { get; }

        /// <summary>
        /// The message to display
        /// </summary>
        string Message { get; }

        /// <summary>
        /// The title to display
        /// </summary>
        string Title { get; }

        #endregion Properties
    }
}
