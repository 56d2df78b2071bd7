namespace Obrabex.Libraries.MachineEnvironments
{
    /// <summary>
    /// Numeric values are explicit, so they stay stable if stored or compared as integers.
    /// </summary>
    public enum NetworkChangeType
    {
        /// <summary>
        /// Unknown change type.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// A status change.
        /// </summary>
        Status = 1,

        /// <summary>
        /// An address being added.
        /// </summary>
        Added = 2,

        /// <summary>
        /// An address being removed.
        /// </summary>
        Removed = 3
    }
}
