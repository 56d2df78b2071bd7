/*
 * Builds the resiliency key part of the diagnostic data. The Outlook version is first turned into
 * an Office version. The resiliency key checker then runs for that version in the 32-bit registry
 * view and again in the 64-bit view. Each check result becomes plain report records, with the
 * location, kind and status held as strings.
 */
using System.Collections.Generic;
using System.Linq;
using Obrabex.Libraries.Core.Functional;
using Obrabex.Libraries.HealthCentre.Diagnostics.Models;
using Obrabex.Libraries.HealthCentre.Extensions.ResiliencyKeys;
using Obrabex.Libraries.HealthCentre.Registry;
using Obrabex.Libraries.HealthCentre.ResiliencyKeys;

namespace Obrabex.Libraries.HealthCentre.Diagnostics.Internals.DiagnosticInformationProviders;

internal sealed class ResiliencyKeyInformationDataProvider : IDiagnosticInformationProvider<ResiliencyKeyInformationData>
{
    private readonly IOutlookVersionProvider _outlookVersionProvider;
    private readonly IResiliencyKeysChecker _resiliencyKeysChecker;

    public ResiliencyKeyInformationDataProvider(
        IOutlookVersionProvider outlookVersionProvider,
        IResiliencyKeysChecker resiliencyKeysChecker)
    {
        _outlookVersionProvider = outlookVersionProvider;
        _resiliencyKeysChecker = resiliencyKeysChecker;
    }

    /// <summary>
    /// Bind runs only when the Outlook version maps to an Office version; otherwise that failure is
    /// returned and no registry check is made.
    /// </summary>
    public Result<ResiliencyKeyInformationData> GetData()
    {
        return OfficeVersion
            .FromOutlookVersion(_outlookVersionProvider.GetOutlookVersion())
            .Bind(officeVersion => GetResiliencyKeyInformationForOfficeVersion(officeVersion).ToResult());
    }

    private ResiliencyKeyInformationData GetResiliencyKeyInformationForOfficeVersion(OfficeVersion officeVersion)
    {
        // SelectMany is deferred, so the checker is called when the sequence is enumerated;
        // results for the 32-bit view come before the 64-bit ones.
        return new ResiliencyKeyInformationData(
            new[] { RegView.Registry32, RegView.Registry64 }
                .SelectMany(regView => GetResiliencyKeyResultsForOfficeVersionAndRegView(officeVersion, regView)));
    }

    private IEnumerable<ResiliencyKeyResultData> GetResiliencyKeyResultsForOfficeVersionAndRegView(
        OfficeVersion officeVersion,
        RegView regView)
    {
        return _resiliencyKeysChecker
            .CheckResiliencyKeys(regView, officeVersion)
            .Select(GetResiliencyKeyResultData);
    }

    /// <summary>
    /// The expected key is always converted, while the actual key stays None when no key was found.
    /// The fault is passed through unchanged, and a result with no status is reported as "Failed".
    /// </summary>
    private ResiliencyKeyResultData GetResiliencyKeyResultData(ResiliencyKeyResult result)
    {
        return new ResiliencyKeyResultData(
            expectedKey: ConvertToResiliencyKeyData(result.ExpectedKey),
            actualKey: result.ActualKey
                .Map(
                    k => (Maybe<ResiliencyKeyData>)ConvertToResiliencyKeyData(k),
                    () => Maybe<ResiliencyKeyData>.None()),
            fault: result.Fault,
            status: result
                .GetRegKeyStatus()
                .Map(
                    s => s.Name,
                    () => "Failed"));
    }

    /// <summary>
    /// Location and kind are stored as their ToString text, so the report data holds only strings
    /// plus the raw data object.
    /// </summary>
    private ResiliencyKeyData ConvertToResiliencyKeyData(ResiliencyKey resiliencyKey)
    {
        return new ResiliencyKeyData(
            location: resiliencyKey.Location.ToString(),
            name: resiliencyKey.Name,
            kind: resiliencyKey.Kind.ToString(),
            data: resiliencyKey.Data);
    }
}
