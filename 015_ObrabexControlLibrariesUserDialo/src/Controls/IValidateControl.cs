namespace Obrabex.ControlLibraries.UserDialogs.Controls
{
    #region Using Directives

    using System.ComponentModel;

    #endregion

    /// <summary>
    /// Interface which defines a validatable control.
    /// </summary>
    internal interface IValidateControl : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets a value indicating whether the control's current input is valid; raises
        /// PropertyChanged when it changes.
        /// </summary>
        bool IsValid { get; }
    }
}
