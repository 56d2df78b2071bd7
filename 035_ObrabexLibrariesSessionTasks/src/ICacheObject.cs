using System;

namespace Obrabex.Libraries.SessionTasks
{
    /// <summary>
    /// Cache object that raises an event when its data is modified
    /// </summary>
    public interface ICacheObject
    {
        /// <summary>
        /// Indicates the data has been changed
        /// </summary>
        event EventHandler Changed;
    }
}
