namespace Obrabex.ControlLibraries.UserDialogs.Factories
{
    #region Using Directives

    using System;

    #endregion

    /// <summary>
    /// Defines a contract for managing the lifetime and visibility of dlp/information dialog dialogs.
    /// </summary>
    public interface IDialogLifetimeController
    {
        /// <summary>
        /// Gets the instance of the modal dialog to be used for DLP control.
        /// </summary>
        IObrabexDialog DlpInstance { get; }

        /// <summary>
        /// Gets the instance of the modal dialog to be used for Information display.
        /// </summary>
        IObrabexDialog InformationInstance { get; }

        /// <summary>
        /// Gets or sets the handle of the parent window of the modal dialog.
        /// </summary>
        IntPtr DialogParent { get; set; }

        /// <summary>
        /// Gets or sets the window to hide the dialogs from. Useful when we don't want additional taskbar icons/actions on some 
        /// products.
        /// </summary>
        ICanHideWindow WindowToHide { get; set; }

        /// <summary>
        /// Activates the dialog.
        /// </summary>
        void Activate();

        /// <summary>
        /// Terminates the dialog.
        /// </summary>
        /// <param name="closedByMessage">a value indicating whether the close was instigated by a message.</param>
        void Close(bool closedByMessage);
    }

    /// <summary>
    /// Defines an interface which supports hiding a window.
    /// </summary>
    public interface ICanHideWindow
    {
        /// <summary>
        /// Hides the target window.
        /// </summary>
        void Hide();
    }
}
