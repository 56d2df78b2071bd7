namespace Obrabex.ControlLibraries.UserDialogs.Activities
{
    using DynamicTextControl.Contract;
    using Libraries.Registrar.Contract;

    /// <summary>
    /// Defines the control service interface.
    /// </summary>
    public interface IControlService
    {
        /// <summary>
        /// Gets the file reader service. Needed for dynamic text.
        /// </summary>
        IObrabexFileReader FileReader { get; }

        /// <summary>
        /// Gets the ESI registry manager service.
        /// </summary>
        IEsiRegistry EsiRegistry { get; }

        /// <summary>
        /// Gets the control activity handler, used to process user actions performed within docked controls powered by the user dialogs library.
        /// These actions can be used to reset activity totals, and marshal active control alerts.
        /// </summary>
        IControlActivityHandler ControlActivityHandler { get; }
    }
}
