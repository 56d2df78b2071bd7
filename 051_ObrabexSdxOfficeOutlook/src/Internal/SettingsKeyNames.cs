namespace Obrabex.Sdx.Office.Outlook.Internal
{
    /// <summary>
    /// Value names under Software\Obrabex\Switch in HKLM or HKCU.
    /// </summary>
    internal sealed class SettingsKeyNames
    {
        public const string BaseKey = @"Obrabex\Switch";

        public const string RetryAttempts = "RetryAttempts";

        public const string RetryInterval = "RetryInterval";

        public const string RegRetryIntervals = "RegRetryIntervals";

        public const string AutomaticDecryption = "OutlookMessageProtection";

        /// <summary>
        /// The value names say minutes; the readers treat the numbers as minutes despite the
        /// constant names.
        /// </summary>
        public const string EntryCacheSecs = "EntryCacheMins";
        public const string ListCacheSecs = "ListCacheMins";

        /// <summary>
        ///     Registry DWORD. Not enabled by default. If 1, trace DL-expansion process
        /// </summary>
        public const string DLExpandTrace = "DLExpandTrace";
        /// <summary>
        ///     Registry DWORD. Not enabled by default. If 1, trace ingest diagnostics
        /// </summary>
        public const string IngestTrace = "IngestTrace";
        /// <summary>
        ///     Registry DWORD. Not enabled by default. If 1, trace general diagnostics
        /// </summary>
        public const string Diagnostics = "Diagnostics";

        public const string LoggingLevel = "LoggingLevel";

        public const string ExpansionTimeout = "ExpansionTimeoutSecs";
    }
}
