namespace Obrabex.ControlLibraries.UserDialogs.EventArgs
{
    using System.Windows;
    using Obrabex.ControlLibraries.UserDialogs.Models;


    /// <summary>
    /// Carries the chosen classification in a routed event.
    /// </summary>
    internal class ClassificationEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="ClassificationEventArgs"/> class.
        /// </summary>
        /// <param name="routedEvent">the routed event</param>
        /// <param name="source">the sender of the event.</param>
        /// <param name="classification">the classification item</param>
        public ClassificationEventArgs(RoutedEvent routedEvent, object source, ClassificationItem classification)
            : base(routedEvent, source)
        {
            // May be null; the constructor does not check it.
            Classification = classification;
        }

        /// <summary>
        /// Gets the classification.
        /// </summary>
        public ClassificationItem Classification { get; }
    }
}
