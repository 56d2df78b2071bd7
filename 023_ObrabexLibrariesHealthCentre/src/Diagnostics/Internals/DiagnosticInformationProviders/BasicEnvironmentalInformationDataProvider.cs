/*
 * Gathers a snapshot of the host environment into one BasicEnvironmentalInformationData: OS
 * version, OS and process bitness, the add-in, Outlook and WebView2 versions, culture names, the
 * local time zone, and the current local and UTC timestamps. The three injected version providers
 * are the only collaborators, and every other value comes from framework statics read when GetData
 * runs. Each call builds a fresh record, and nothing is cached between calls.
 */
using System;

using Obrabex.Libraries.Core.Extensions.Functions;
using Obrabex.Libraries.Core.Functional;
using Obrabex.Libraries.HealthCentre.Diagnostics.Models;
using Obrabex.Libraries.HealthCentre.Extensions.Temporal;
using Obrabex.Libraries.HealthCentre.Faults;

namespace Obrabex.Libraries.HealthCentre.Diagnostics.Internals.DiagnosticInformationProviders
{
    internal sealed class BasicEnvironmentalInformationDataProvider : IDiagnosticInformationProvider<BasicEnvironmentalInformationData>
    {
        private readonly IAddInVersionProvider _addInVersionProvider;
        private readonly IOutlookVersionProvider _outlookVersionProvider;
        private readonly IWebView2VersionProvider _webView2VersionProvider;

        public BasicEnvironmentalInformationDataProvider(IAddInVersionProvider addInVersionProvider,
            IOutlookVersionProvider outlookVersionProvider,
            IWebView2VersionProvider webView2VersionProvider)
        {
            _addInVersionProvider = addInVersionProvider;
            _outlookVersionProvider = outlookVersionProvider;
            _webView2VersionProvider = webView2VersionProvider;
        }

        /// <summary>
        /// Returns the record itself, which the Result return type turns into a success by
        /// conversion. There is no try/catch, so an exception from a version provider escapes
        /// instead of becoming a fault.
        /// </summary>
        public Result<BasicEnvironmentalInformationData> GetData()
        {
            // A missing WebView2 version is reported as the text "missing", not as a fault. The
            // offset is taken for the current instant, so it includes daylight saving: a zone at
            // +01:00 standard time reports "02:00:00" in summer, while the name stays the standard
            // one.
            return new BasicEnvironmentalInformationData(System.Environment.OSVersion.ToString(),
                System.Environment.Is64BitOperatingSystem,
                System.Environment.Is64BitProcess,
                _addInVersionProvider.GetAddInVersion().ToString(),
                _outlookVersionProvider.GetOutlookVersion().ToString(),
                _webView2VersionProvider.GetWebView2Version().Map(version => version.ToString(),
                    () => "missing"),
                System.Globalization.CultureInfo.CurrentCulture.Name,
                System.Globalization.CultureInfo.CurrentUICulture.Name,
                new TimeZoneInformationData(System.TimeZoneInfo.Local.StandardName,
                    TimeZoneInfo.Local.GetUtcOffset(DateTimeOffset.UtcNow).ToString()),
                DateTime.Now.ToIso8601DateTimeString(),
                DateTime.UtcNow.ToIso8601DateTimeString());
        }
    }
}
