/*
 * Turns a wrapped access failure into a PackageOpenerException inside a
 * ValidateAccessRequestResult. Each Create method picks a mapping function and returns a Builder.
 * The caller then calls FromReason or FromReasonOffline with the OpenPackageResult, which runs the
 * mapping and may update that result. Build comes last. Calling Build before either FromReason
 * method yields a result whose exception is null.
 */
using Obrabex.Libraries.Packages.Exceptions;
using Obrabex.Libraries.Packages.ExceptionWrappers;
using Obrabex.Sdx.ClientServer.CSLib;

namespace Obrabex.Libraries.Packages.Models;

/// <summary>
/// Turns a wrapped access failure into a failed ValidateAccessRequestResult whose PackageOpenerException tells the caller what to do next.
/// </summary>
public static class ValidateAccessRequestFactory
{
    public static IExceptionBuilder CreateFromAccessDenied(IExceptionWrapper wrapper) => new Builder(wrapper, AccessDenied);

    /// <summary>
    /// Connection point failures get the same mapping as any other exception: the exception's
    /// message with reason Unknown.
    /// </summary>
    public static IExceptionBuilder CreateFromConnectionPointException(IExceptionWrapper wrapper) => CreateFromException(wrapper);

    public static IExceptionBuilder CreateFromWebException(IExceptionWrapper wrapper) => new Builder(wrapper, (w, result, offline) =>
        // A network failure on a package with offline data asks for the offline password.
        result.OfflineInformation != null && !result.OfflineInformation.IsEmpty
            ? new PackageOpenerException(PackageOpenExceptionReason.RequestOfflinePassword, "Offline password required", w.UnderlyingException)
            : new PackageOpenerException(PackageOpenExceptionReason.UnableToConnect, "Unable to contact Switch server. Please check your Internet connection", w.UnderlyingException));

    /// <summary>
    /// When there is no underlying exception, the message falls back to "Unknown error".
    /// </summary>
    public static IExceptionBuilder CreateFromException(IExceptionWrapper wrapper) => new Builder(wrapper, (w, result, offline) =>
        new PackageOpenerException(w.UnderlyingException?.Message ?? "Unknown error", w.UnderlyingException));

    /// <summary>
    /// Besides choosing the reason, this mapping writes into the OpenPackageResult, so the caller's
    /// result object changes as a side effect.
    /// </summary>
    private static PackageOpenerException AccessDenied(IExceptionWrapper w, OpenPackageResult result, bool offline)
    {
        var ex = w.UnderlyingException;
        // These two reasons ask for policy notes both online and offline. The note ids and
        // restrictions are copied onto the result before that.
        if (w.Reason == AccessDenialReason.AuthenticationRequired || w.Reason == AccessDenialReason.MaximumTotalAccessReached)
        {
            result.RequiredPolicyNoteIds = w.RequiredPolicyNotes;
            result.RestrictionList = w.Restrictions;
            if (offline)
            {
                // Offline, the notes come from the package's offline data, not from the server.
                result.RequiredPolicyNotes = result.OfflineInformation.GetPolicyNotes(w.RequiredPolicyNotes?.ToArray());
            }
            return new PackageOpenerException(PackageOpenExceptionReason.RequiresPolicyNotes, "policy note required", ex);
        }

        // Online, every other denial is reported with reason Unknown and the exception's message,
        // or with "Access denied" when there is no exception.
        if (!offline)
        {
            return new PackageOpenerException(PackageOpenExceptionReason.Unknown, ex?.Message ?? "Access denied", ex);
        }

        // Expiry and not-yet-valid denials get their own reasons only when offline.
        if (w.Reason == AccessDenialReason.MediumExpired)
        {
            return new PackageOpenerException(PackageOpenExceptionReason.Expired, "Package has expired", ex);
        }

        if (w.Reason == AccessDenialReason.MediumNotYetValid)
        {
            return new PackageOpenerException(PackageOpenExceptionReason.NotYetValid, "package is not yet valid", ex);
        }

        // Every other offline denial is reported as a wrong password.
        result.OfflinePasswordAttempt++;
        // The attempt counter on the result was just raised by one, so two such denials starting
        // from zero leave OfflinePasswordAttempt at 2.
        return new PackageOpenerException(PackageOpenExceptionReason.InvalidPassword, "Invalid offline password entered", ex);
    }

    private sealed class Builder : IExceptionBuilder, IValidationResultBuilder
    {
        private readonly IExceptionWrapper _wrapper;
        /// <summary>
        /// The mapping receives the wrapper, the caller's result and whether the check is offline,
        /// and returns the exception to report.
        /// </summary>
        private readonly Func<IExceptionWrapper, OpenPackageResult, bool, PackageOpenerException> _map;
        private PackageOpenerException _exception;

        public Builder(IExceptionWrapper wrapper, Func<IExceptionWrapper, OpenPackageResult, bool, PackageOpenerException> map)
        {
            _wrapper = wrapper;
            _map = map;
        }

        /// <summary>
        /// Both FromReason methods overwrite the stored exception, so the last one called before
        /// Build decides the result.
        /// </summary>
        public IValidationResultBuilder FromReason(OpenPackageResult openPackageResult)
        {
            _exception = _map(_wrapper, openPackageResult, false);
            return this;
        }

        public IValidationResultBuilder FromReasonOffline(OpenPackageResult openPackageResult)
        {
            _exception = _map(_wrapper, openPackageResult, true);
            return this;
        }

        public ValidateAccessRequestResult Build() => new ValidateAccessRequestResult { PackageOpenerException = _exception };
    }
}
