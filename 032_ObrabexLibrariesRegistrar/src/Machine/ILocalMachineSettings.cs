/*
 * Contracts for machine-wide settings. ILocalMachineSettings exposes typed values, flags saying
 * whether the server and feature keys exist, a feature toggle view, and methods to write changes
 * and list expected and unexpected keys. The internal ILocalMachineSwitchKey loads values from an
 * IObrabexKeys and opens or creates registry keys. Nullable properties can report a missing value,
 * while plain int ones have no way to signal absence.
 */
using System;
using System.Collections.Generic;
using Obrabex.Libraries.Registrar.Contract;
using Obrabex.Libraries.Registrar.Models;
using Obrabex.Libraries.Registrar.Requests;
using Microsoft.Win32;
using Optional;

namespace Obrabex.Libraries.Registrar.Machine
{
    public interface ILocalMachineSettings
    {
        IEnumerable<string> LoggingListeners { get; }
        int ProgressDialogDelay { get; }
        /// <summary>
        /// Nullable, so null can mean the level is unset, which stays distinct from a level of
        /// zero.
        /// </summary>
        int? LogLevel { get; }
        string InstallLocation { get; }
        string? DeviceId { get; }
        int AdvancedLogger { get; }
        string GcOverride { get; }
        string AllowedLogins { get; }
        int? AnonymousSend { get; }
        int DisableAutoSignIn { get; }
        int EnableCreateMessage { get; }
        int EnableCreatePackage { get; }
        int? ExpansionTimeoutSecs { get; }
        uint? NoExpandCount { get; }
        string? NoExpandList { get; }
        int? ForceGatewayMode { get; }
        int GalFilterLimit { get; }
        string GatewayAddress { get; }
        int HideTrayIcon { get; }
        string IdentityProviderHost { get; }
        int? KeepEncrypted { get; }
        int? LftLinkDetection { get; }
        int? DemTextDetection { get; }
        int? LargeFileAttach { get; }
        int? LargeFileBar { get; }
        /// <summary>
        /// Unsigned and nullable: a size bound cannot be negative, and null leaves the bound unset.
        /// </summary>
        uint? LargeFileMaxKB { get; }
        uint? LargeFileMinKB { get; }
        int? LargeFileMode { get; }
        int MaxConcurrentUploads { get; }
        uint? MinimumSizeKB { get; }
        int OutlookAddin { get; }
        int? OutlookAddinIdCheck { get; }
        int? OutlookCategoriesColor { get; }
        int? OutlookDisableCategories { get; }
        string OutlookDisableCategoriesForLabels { get; }
        int OutlookErrorLevel { get; }
        int OutlookForward { get; }
        int? OutlookMatchSenderAddress { get; }
        int? OutlookRestrictionsButton { get; }
        int? OutlookSentPackagesButton { get; }
        int OutlookPendingRequestsButton { get; }
        int RetryAttempts { get; }
        int RetryInterval { get; }
        string Server { get; }
        int ShowLabelIconsInXP { get; }
        string Token { get; }
        string TrustNetworkAddress { get; }
        int TrustNetworkDiagnostics { get; }
        int UseDPAPIToken { get; }
        int UseStandardTrayUI { get; }
        int? WsFedMode { get; }
        int? OutlookRbpButton { get; }
        int? LftAttachManifest { get; }
        string LftStorage { get; }
        string XSwitch { get; }
        /// <summary>
        /// Existence flags kept apart from the values, so a missing key can be told from one whose
        /// values read as defaults.
        /// </summary>
        bool ServerKeyExists { get; }
        bool FeatureKeyExists { get; }
        IFeatureToggle FeatureToggle { get; }
        string ObrabexLocation { get; }
        int PolicyCheckInSeconds { get; }
        DomainKeys DomainKeys { get; }
        /// <summary>
        /// Writes land under the feature key; WriteObrabexKey targets the main key.
        /// </summary>
        void WriteFeatureKey(RequestKeyChange requestKeyChange);
        /// <summary>
        /// Takes the same RequestKeyChange type as WriteFeatureKey, so one request shape can be
        /// routed to either key.
        /// </summary>
        void WriteObrabexKey(RequestKeyChange requestKeyChange);

        /// <summary>
        /// Both methods return KeyProperties sequences, so expected and unexpected entries can be
        /// compared or reported the same way.
        /// </summary>
        IEnumerable<KeyProperties> UnexpectedKeys();
        IEnumerable<KeyProperties> ExpectedKeys();
    }

    /// <summary>
    /// Each loader returns the same interface, so calls can chain, for example
    /// RegistryValues(keys).RegistryFeatureValues(keys).RegistryDomainValues(keys).
    /// </summary>
    internal interface ILocalMachineSwitchKey
    {
        ILocalMachineSwitchKey RegistryValues(IObrabexKeys keys);
        ILocalMachineSwitchKey RegistryFeatureValues(IObrabexKeys keys);
        ILocalMachineSwitchKey RegistryDomainValues(IObrabexKeys keys);
        /// <summary>
        /// Takes no writable flag, unlike the resiliency keys' Open, and failure can come back as
        /// the Exception side instead of a key.
        /// </summary>
        Option<RegistryKey, Exception> Open();
        /// <summary>
        /// The parent key is passed in explicitly, so the caller must already hold an open key, for
        /// example one obtained from Open.
        /// </summary>
        Option<RegistryKey, Exception> CreateSubKey(RegistryKey key, string keyName);
        bool FeatureExists { get; }
        string Location { get; }
    }
}
