using System;

namespace Obrabex.Sdx.Office.Outlook.Internal.ActivityMonitoring
{
    /// <summary>
    /// An object that monitors the activity of a resource and provides notifications about its activity.
    /// </summary>
    public interface IActivityMonitor
    {
        /// <summary>
        /// An event for notifcation of when the active state has changed.
        /// </summary>
        event EventHandler ActiveStateChanged;

        /// <summary>
        /// The current active state.
        /// </summary>
        bool IsActive { get; }

        /// <summary>
        /// Indicates if an activity monitor has been closed.
        /// </summary>
        bool IsClosed { get; }

        /// <summary>
        /// The name of the resource that is being monitored.
        /// </summary>
        string Name { get; }
    }
}
