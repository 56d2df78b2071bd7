namespace Obrabex.ControlLibraries.UserDialogs.EventArgs
{
    using System.Windows;
    using Obrabex.ControlLibraries.UserDialogs.Models;

    /// <summary>
    /// Carries the chosen mechanism in a routed event.
    /// </summary>
    internal class MechanismEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="MechanismEventArgs"/> class.
        /// </summary>
        /// <param name="routedEvent">the routed event</param>
        /// <param name="source">the sender of the event.</param>
        /// <param name="mechanism">the mechanism item</param>
        public MechanismEventArgs(RoutedEvent routedEvent, object source, MechanismItem mechanism)
            : base(routedEvent, source)
        {
            Mechanism = mechanism;
        }

        /// <summary>
        /// Gets the mechanism.
        /// </summary>
        public MechanismItem Mechanism { get; }
    }
}
