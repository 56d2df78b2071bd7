/*
 * Holds the names under which machine settings are stored: two backslash-separated base key paths
 * and the value names read beneath them. Several constants differ from their stored strings, so
 * the string, not the constant name, is what must match the existing setting. Changing a string
 * changes which stored setting is looked up.
 */
namespace Obrabex.Libraries.MachineEnvironments.Settings
{
    /// <summary>
    /// Provides a class with all the shared keyname data for settings stored on the machine
    /// </summary>
    internal static class SettingsKeyNames
    {
        public const string BaseKey = @"Obrabex\Switch";
        public const string WorkspaceBaseKey = @"Obrabex\Workspace";
        public const string MaxUploads = "MaxUploads";
        public const string RetryAttempts = "RetryAttempts";
        public const string RetryInterval = "RetryInterval";
        public const string ShowWelcome = "ShowWelcome";
        /// <summary>
        /// The constant is AllowedIds, but the stored name is AllowedLogins.
        /// </summary>
        public const string AllowedIds = "AllowedLogins";
        public const string OutlookClientDisabled = "DisableClientOutlook";
        public const string UseStandardTrayUI = "UseStandardTrayUI";
        /// <summary>
        /// Stored as DisableAutoSignIn; whether true means disabled is decided where the value is
        /// read.
        /// </summary>
        public const string SupportAutoSignIn = "DisableAutoSignIn";
        public const string HideTrayIcon = "HideTrayIcon";
        public const string LoginToken = "token";
        public const string LoggingLevel = "LoggingLevel";
        public const string ProxyOverride = "ProxyOverride";
        public const string AdfsReconnectDelay = "AdfsReconnectDelay";
        public const string AdfsKerberosOnly = "AdfsKerberosOnly";
        public const string AdfsAutoReconnect = "AdfsAutoReconnect";
        public const string AutoPopulateGal = "AutoPopulateGal";
        public const string GalFilterLimit = "GalFilterLimit";
        public const string GalDomainExclusions = "GalDomainExclusions";
        public const string EnableCreateMessage = "EnableCreateMessage";
        public const string EnableCreatePackage = "EnableCreatePackage";
        /// <summary>
        /// The stored name lacks the Outlook prefix.
        /// </summary>
        public const string OutlookLargeFileMode = "LargeFileMode";
        public const string UseDPAPIToken = "UseDPAPIToken";
        public const string HistoricPackages = "HistoricPackages";
        public const string AutoClassify = "AutoClassify";
        public const string BannerToggleVisibility = "BannerToggleVisibility";
        public const string StandaloneMode = "StandaloneMode";
        public const string RegRetryIntervals = "RegRetryIntervals";
        public const string LftStorageUrl = "LftStorage";
        public const string LftAttachManifest = "LftAttachManifest";
        /// <summary>
        /// The stored name is ManageLocal.
        /// </summary>
        public const string WKSManageLocalServers = "ManageLocal";
        public const string ExpansionTimeout = "ExpansionTimeoutSecs";
        /// <summary>
        /// The stored names end in Mins while these constant names end in Secs.
        /// </summary>
        public const string EntryCacheSecs = "EntryCacheMins";
        public const string ListCacheSecs = "ListCacheMins";
        public const string MessageSyncInterval = "MessageSyncInterval";
        public const string MessageSyncUIDelay = "MessageSyncUIDelay";
        public const string IngestOverride = "IngestOverride";
        public const string DLExpandTrace = "DLExpandTrace";
        public const string IngestFolder = "IngestFolder";
        public const string WSFedMode = "WSFedMode";
    }
}
