namespace Obrabex.ControlLibraries.UserDialogs.EventArgs
{
    using System.Windows;
    using Obrabex.ControlLibraries.UserDialogs.Models;


    /// <summary>
    /// Carries the tag the sender picked in a routed event.
    /// </summary>
    internal class TagEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="TagEventArgs"/> class.
        /// </summary>
        /// <param name="routedEvent">the routed event</param>
        /// <param name="source">the sender of the event.</param>
        /// <param name="tagItem">the tag item</param>
        public TagEventArgs(RoutedEvent routedEvent, object source, TagItem tagItem)
            : base(routedEvent, source)
        {
            // May be null; the constructor does not check it.
            TagItem = tagItem;
        }

        /// <summary>
        /// Gets the selected tag.
        /// </summary>
        public TagItem TagItem { get; }
    }
}
