/*
 * Immutable snapshot of environment facts for a diagnostic report: OS and process bitness, add-in,
 * Outlook and WebView2 versions, cultures, time zone, and the current local and UTC times. Every
 * value is stored exactly as passed, with no null or format checks.
 */
using System;

namespace Obrabex.Libraries.HealthCentre.Diagnostics.Models
{
    public sealed class BasicEnvironmentalInformationData
    {
        /// <summary>
        /// Internal, so only this assembly builds it; callers must format versions and times into
        /// strings beforehand.
        /// </summary>
        internal BasicEnvironmentalInformationData(
            string operatingSystemVersion,
            bool is64BitOperatingSystem,
            bool is64BitProcess,
            string addInVersion,
            string outlookVersion,
            string webView2Version,
            string currentCulture,
            string currentUICulture,
            TimeZoneInformationData timeZone,
            string localTime,
            string utcTime)
        {
            OperatingSystemVersion = operatingSystemVersion;
            Is64BitOperatingSystem = is64BitOperatingSystem;
            Is64BitProcess = is64BitProcess;
            AddInVersion = addInVersion;
            OutlookVersion = outlookVersion;
            WebView2Version = webView2Version;
            CurrentCulture = currentCulture;
            CurrentUICulture = currentUICulture;
            TimeZone = timeZone;
            LocalTime = localTime;
            UtcTime = utcTime;
        }

        public string OperatingSystemVersion { get; }

        public bool Is64BitOperatingSystem { get; }

        public bool Is64BitProcess { get; }

        public string AddInVersion { get; }

        public string OutlookVersion { get; }

        public string WebView2Version { get; }

        public string CurrentCulture { get; }

        public string CurrentUICulture { get; }

        /// <summary>
        /// The one nested object here; it may be null, since nothing checks it.
        /// </summary>
        public TimeZoneInformationData TimeZone { get; }

        public string LocalTime { get; }

        public string UtcTime { get; }
    }
}
