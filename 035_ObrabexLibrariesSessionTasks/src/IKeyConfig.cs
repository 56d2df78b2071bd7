namespace Obrabex.Libraries.SessionTasks
{
    /// <summary>
    /// Stores keys for later use
    /// </summary>
    public interface IKeyConfig
    {
        /// <summary>
        /// The key collection
        /// </summary>
        KeyCollection KeyCollection { get; }
    }
}
