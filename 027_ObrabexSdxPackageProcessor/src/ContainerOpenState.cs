namespace Obrabex.Sdx.PackageProcessor
{
    ////////////////////////////////////////////////////////////////////////////
    /// <summary>
    /// Indicates the current stage of a package open operation.
    /// </summary>
    public enum ContainerOpenState
    {
        /// <summary>
        /// Unknown state.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Just starting.
        /// </summary>
        Starting,

        /// <summary>
        /// Accessing as anonymous.
        /// </summary>
        AccessingAnonymous,

        /// <summary>
        /// Accessing as authenticated.
        /// </summary>
        AccessingAuthenticated,

        /// <summary>
        /// Downloading policy notes.
        /// </summary>
        DownloadingPolicyNotes,

        /// <summary>
        /// Opening container.
        /// </summary>
        VerifyingContainer,
    }
}
