namespace Obrabex.ControlLibraries.UserDialogs.Factories
{
    using System;
    using System.Runtime.InteropServices;
    using MediatR;


    /// <summary>
    /// Allows the dialog to be centrally accessed.
    /// </summary>
    public sealed class DialogLifetimeController : IDialogLifetimeController
    {
       // ReSharper disable InconsistentNaming
        private readonly IMediator _mediator;
        /// <summary>
        /// One dialog is shared by the DLP and information paths; whichever instance method runs
        /// first while it is null decides how it is configured.
        /// </summary>
        private IObrabexDialog _dialog;
       // ReSharper restore InconsistentNaming

        /// <summary>
        /// Sets the active window based on the specified window handle.
        /// </summary>
        /// <param name="hWnd">The handle of the window to activate.</param>
        [DllImport("user32.dll")]
        private static extern IntPtr SetActiveWindow(IntPtr hWnd);

        /// <summary>
        /// Guards creation in InformationInstance only; DlpInstance and Close do not take it.
        /// </summary>
        private object _dialogLock = new object();

        /// <summary>
        /// Gets or sets the value of the DialogParent property. This can be used to effectively modalise the dialog.
        /// </summary>
        /// <value>The value of the DialogParent property.</value>
        public IntPtr DialogParent { get; set; } = IntPtr.Zero;

        /// <summary>
        /// Initialises a new instance of the <see cref="DialogLifetimeController"/> class.
        /// </summary>
        /// <param name="mediator">The mediator.</param>
        public DialogLifetimeController(IMediator mediator)
        {
            _mediator = mediator;
        }

       /// <summary>
        /// Explicit implementation for interface. Returns the dialog configured for DLP dialogs.
        /// </summary>
        IObrabexDialog IDialogLifetimeController.DlpInstance => DlpInstance();

       /// <summary>
        /// Explicit implementation for interface. Returns the dialog configured for information dialogs.
        /// </summary>
        IObrabexDialog IDialogLifetimeController.InformationInstance => InformationInstance();

       /// <summary>
       /// Gets or sets the value of the WindowToHide.
       /// </summary>
       /// <value>The value of the WindowToHide.</value>
       public ICanHideWindow WindowToHide { get; set; }

        /// <summary>
        /// Activates the dialog.
        /// </summary>
        public void Activate()
        {
            // Only hands focus back to the parent when a parent handle was set and a dialog
            // exists.
            if (DialogParent != IntPtr.Zero && _dialog != null)
            {
                SetActiveWindow(DialogParent);
            }
        }

        /// <summary>
        /// Closes the dialog.
        /// </summary>
        public void Close(bool closedByMessage)
        {
            if (_dialog != null && _dialog.IsVisible())
            {
                // Activates the parent first so focus returns to it when the dialog closes.
                Activate();
                _dialog.CloseDialog(closedByMessage);
            }

            // Cleared even when the dialog was not visible, so the next instance call builds a new
            // dialog.
            _dialog = null;
        }

        /// <summary>
        /// Returns a Dialog instance which has been configured for informatin dialogs.
        /// </summary>
        /// <returns>An instance of the <see cref="IObrabexDialog"/></returns>
        public IObrabexDialog InformationInstance()
        {
            // If a dialog already exists it is returned as it is, even if it was configured for
            // DLP.
            lock (_dialogLock)
            {
                if (_dialog == null)
                {
                    _dialog = new ObrabexDialog(_mediator, DialogParent);
                    _dialog.ConfigureForInformationDialog();
                }
            }

            // Read outside the lock, so a Close on another thread between the check and this
            // return can make it return null.
            return _dialog;
        }

        /// <summary>
        /// Returns a Dialog instance which has been configured for DLP dialogs.
        /// </summary>
        /// <returns>An instance of the <see cref="IObrabexDialog"/></returns>
        public IObrabexDialog DlpInstance()

        {
            // Reuses an existing dialog even if it was configured for information dialogs.
            if (_dialog == null)
            {
                _dialog = new ObrabexDialog(_mediator, DialogParent);
                _dialog.ConfigureForDlpDialog();
                // Hidden only when a new dialog is created, not on reuse.
                WindowToHide?.Hide();
            }

            return _dialog;
        }
    }
}
