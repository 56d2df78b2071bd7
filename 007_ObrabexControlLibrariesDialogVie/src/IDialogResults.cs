namespace Obrabex.ControlLibraries.DialogViews
{
    /// <summary>
    /// The parameter is contravariant, so a handler for a base viewmodel type can also serve
    /// dialogs of derived types.
    /// </summary>
    public interface IDialogResults<in T>
    {
        #region Methods

        /// <summary>
        /// Executed on click of an OK button (if existent)
        /// </summary>
        /// <param name="result">The current viewmodel</param>
        void OkClick(T result);

        /// <summary>
        /// Executed on click of a cancel button (if existent)
        /// </summary>
        /// <param name="result">The current viewmodel</param>
        void CancelClick(T result);

        #endregion Methods
    }
}
