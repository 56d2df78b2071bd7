/*
 * Reasons a package may fail to open; Unknown comes first, so it is the default value of zero.
 */
namespace Obrabex.Libraries.Packages.Exceptions
{
    public enum PackageOpenExceptionReason
    {
        Unknown,
        NotSignedIn,
        UnableToConnect,
        RequiresPolicyNotes,
        RequestOfflinePassword,
        PackageNotSupported,
        InvalidPassword,
        PolicyNoteDownloadFailed,
        Expired,
        NotYetValid,
        RecipientNotAllowed
    }
}
