namespace Obrabex.ControlLibraries.UserDialogs.Activities
{
    /// <summary>
    /// Defines a public interface used to track control activities.
    /// </summary>
    public interface IControlActivityHandler
    {
        /// <summary>
        /// The specified user activity rose, most likely caused by an active user interface.
        /// </summary>
        /// <param name="controlActivity">The specific instance which provides details of the user activity that rose, and any abstractions.</param>
        void ActivityOccurred(ControlActivity controlActivity);
    }
}
