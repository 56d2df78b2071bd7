namespace Obrabex.Sdx.PackageProcessor
{
    ////////////////////////////////////////////////////////////////////////////
    /// <summary>
    /// This represents the different stages of a package operation.
    /// </summary>
    public enum PackageState
    {
        /// <summary>
        /// Indicates an unknown state.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// We are preparing to pick up the package and call the engine to start it.
        /// </summary>
        Waiting,

        /// <summary>
        /// The PackageProcessor has just been called and we are starting up.  This state is often skipped if
        /// the packaging is happening fast, so you should be prepared to handle its absence.
        /// </summary>
        Initializing,

        /// <summary>
        /// We are deleting files and directories as specified by the container.
        /// </summary>
        ErasingMedia,

        /// <summary>
        /// We are writing a container to a temporary file, potentially encrypting it.  Often this is quite fast, but
        /// it might also occur concurrently with encrypting and uploading to a server.
        /// </summary>
        Writing,

        /// <summary>
        /// Another name for <see cref="Writing"/>.
        /// </summary>
        Container = Writing,

        /// <summary>
        /// We are encrypting and uploading to a server.  This step may be skipped by mechanisms that don't support
        /// its use.  This happens concurrently with <see cref="ErasingMedia"/> so you may have to keep track of both
        /// states being in play at once.
        /// </summary>
        WritingMedia,

        /// <summary>
        /// We are calculating a file hash of all the files in the container to put that in the svcss packaging metadata.
        /// </summary>
        Hashing,

        /// <summary>
        /// We are performing the last steps of writing the package.
        /// </summary>
        /// <remarks>
        /// While this operation is in progress we can't be sure if an output file
        /// has been corrupted, so you must wait until <see cref="Complete"/>
        /// will be returned from this method's progress object.  If an exception occurs
        /// before then you should attempt to delete the output file.
        /// </remarks>
        Finalizing,

        /// <summary>
        /// The package has successfully completed.
        /// </summary>
        Complete
    }
}
