namespace Obrabex.ControlLibraries.UserDialogs.EventArgs
{
    using System;
    using System.Windows;


    /// <summary>
    /// Routed event arguments with a DateTime.
    /// </summary>
    public sealed class DateTimeEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="DateTimeEventArgs"/> class.
        /// </summary>
        /// <param name="routedEvent">the routed event</param>
        /// <param name="source">the sender of the event.</param>
        /// <param name="dateTimeUtc">the date time </param>
        public DateTimeEventArgs(RoutedEvent routedEvent, object source, DateTime? dateTimeUtc)
            : base(routedEvent, source)
        {
            // Stored as given; the constructor does not convert it to UTC, and null means the
            // restriction is off.
            DateTimeUtc = dateTimeUtc;
        }

        /// <summary>
        /// Gets or sets the date time.
        /// </summary>
        public DateTime? DateTimeUtc { get; set; }
    }
}
