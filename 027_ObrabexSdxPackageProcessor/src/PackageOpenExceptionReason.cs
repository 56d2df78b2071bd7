namespace Obrabex.Sdx.PackageProcessor
{
    ////////////////////////////////////////////////////////////////////////////
    /// <summary>
    /// Reasons why opening a package can fail.
    /// </summary>
    public enum PackageOpenExceptionReason
    {
        /// <summary>
        /// Unknown reason.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// The user is not signed in.
        /// </summary>
        NotSignedIn = 1,

        /// <summary>
        /// The server could not be reached.
        /// </summary>
        UnableToConnect = 2,

        /// <summary>
        /// Policy notes are required.
        /// </summary>
        RequiresPolicyNotes = 3,

        /// <summary>
        /// An offline password must be requested.
        /// </summary>
        RequestOfflinePassword = 4,

        /// <summary>
        /// The package is not supported.
        /// </summary>
        PackageNotSupported = 5,

        /// <summary>
        /// The password is invalid.
        /// </summary>
        InvalidPassword = 6,

        /// <summary>
        /// Downloading the policy notes failed.
        /// </summary>
        PolicyNoteDownloadFailed = 7,

        /// <summary>
        /// The package has expired.
        /// </summary>
        Expired = 8,

        /// <summary>
        /// The package is not yet valid.
        /// </summary>
        NotYetValid = 9,
    }
}
