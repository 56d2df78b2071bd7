namespace Obrabex.Libraries.SessionTasks
{
    /// <summary>
    /// Implementation of <seealso cref="IKeyConfig"/>
    /// </summary>
    public class KeyConfig : IKeyConfig
    {
        /// <summary>
        /// <see cref="IKeyConfig.KeyCollection"/>
        /// </summary>
        public KeyCollection KeyCollection { get; } = new KeyCollection();
    }
}
