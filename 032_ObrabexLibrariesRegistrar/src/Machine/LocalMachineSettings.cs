/*
 * Exposes one machine's settings as typed properties and writes changes back to that machine. The
 * constructor copies every value from an ILocalMachineSwitchKey into an ObrabexKeys snapshot, and
 * each property looks up its entry there by name, ignoring case, then converts it or falls back to
 * a default. ExpectedKeys and UnexpectedKeys use reflection over the KeyDescription attributes to
 * compare the snapshot with the names the class knows. The two write methods open the key, apply
 * one requested change and report the outcome through the success, access-denied or error
 * callbacks on the RequestKeyChange.
 */
namespace Obrabex.Libraries.Registrar.Machine
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using Converter;
    using Microsoft.Win32;
    using Models;
    using Modifiers;
    using Requests;
    using Attribute;

    /// <summary>
    /// Instances come only from the internal constructor, so code outside this assembly gets one
    /// through the ILocalMachineSettings interface.
    /// </summary>
    public sealed class LocalMachineSettings : ILocalMachineSettings
    {
        /// <summary>
        /// Kept after construction for the two write methods and for FeatureKeyExists and
        /// ObrabexLocation, which read from the switch key on each access rather than from _keys.
        /// </summary>
        readonly ILocalMachineSwitchKey _switchKey;
        /// <summary>
        /// Filled by the constructor. Each property runs a linear FirstOrDefault over SwitchKeys,
        /// so when two entries share a name in any case, the first in list order wins.
        /// </summary>
        readonly ObrabexKeys _keys = new ObrabexKeys();

        internal LocalMachineSettings(ILocalMachineSwitchKey switchKey)
        {
            _switchKey = switchKey;
            // All values are read into _keys once, here. The properties return this snapshot, so a
            // change made through WriteObrabexKey does not show in them until a new instance is
            // built.
            switchKey.RegistryValues(_keys);
            // DomainKeys and FeatureToggle get the same switch key and are built once, so these
            // properties keep returning the same objects.
            DomainKeys = new DomainKeys(switchKey);
            FeatureToggle = new FeatureToggle(switchKey);
        }

        [KeyDescription("LoggingListeners")]
        public IEnumerable<string> LoggingListeners => _keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("LoggingListeners", StringComparison.OrdinalIgnoreCase))?.Values ?? new List<string> { "$TextLogger", "$AnalyticsApiLogger" }.AsEnumerable();

        [KeyDescription("ProgressDialogDelay")]
        public int ProgressDialogDelay => ValueConverter.ToInt32OrDefault(_keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("ProgressDialogDelay", StringComparison.OrdinalIgnoreCase))?.Value, 5);

        [KeyDescription("LoggingLevel")]
        public int? LogLevel => _keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("LoggingLevel", StringComparison.OrdinalIgnoreCase))?.Value.ToNullableInt32();

        [KeyDescription("InstallLocation")]
        public string InstallLocation => _keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("InstallLocation", StringComparison.OrdinalIgnoreCase))?.Value;

        [KeyDescription("DeviceId")]
        public string DeviceId => _keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("DeviceID", StringComparison.OrdinalIgnoreCase))?.Value;

        [KeyDescription("AdvancedLogger")]
        public int AdvancedLogger => ValueConverter.ToInt32(_keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("AdvancedLogger", StringComparison.OrdinalIgnoreCase))?.Value);

        [KeyDescription("GcOverride")]
        public string GcOverride => _keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("GcOverride", StringComparison.OrdinalIgnoreCase))?.Value;

        [KeyDescription("AllowedLogins")]
        public string AllowedLogins => _keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("AllowedLogins", StringComparison.OrdinalIgnoreCase))?.Value;

        [KeyDescription("AnonymousSend")]
        public int? AnonymousSend => _keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("AnonymousSend", StringComparison.OrdinalIgnoreCase))?.Value.ToNullableInt32();

        [KeyDescription("DisableAutoSignIn")]
        public int DisableAutoSignIn => ValueConverter.ToInt32(_keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("DisableAutoSignIn", StringComparison.OrdinalIgnoreCase))?.Value);

        [KeyDescription("EnableCreateMessage")]
        public int EnableCreateMessage => ValueConverter.ToInt32(_keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("EnableCreateMessage", StringComparison.OrdinalIgnoreCase))?.Value);

        [KeyDescription("EnableCreatePackage")]
        public int EnableCreatePackage => ValueConverter.ToInt32(_keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("EnableCreatePackage", StringComparison.OrdinalIgnoreCase))?.Value);

        [KeyDescription("ExpansionTimeoutSecs")]
        public int? ExpansionTimeoutSecs => _keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("ExpansionTimeoutSecs", StringComparison.OrdinalIgnoreCase))?.Value.ToNullableInt32();

        [KeyDescription("NoExpandCount")]
        public uint? NoExpandCount => _keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("NoExpandCount", StringComparison.OrdinalIgnoreCase))?.Value.ToNullableUInt32();

        [KeyDescription("NoExpandList")]
        public string NoExpandList => _keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("NoExpandList", StringComparison.OrdinalIgnoreCase))?.Value;

        [KeyDescription("ForceGatewayMode")]
        public int? ForceGatewayMode => _keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("ForceGatewayMode", StringComparison.OrdinalIgnoreCase))?.Value.ToNullableInt32();

        [KeyDescription("GalFilterLimit")]
        public int GalFilterLimit => ValueConverter.ToInt32(_keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("GalFilterLimit", StringComparison.OrdinalIgnoreCase))?.Value);

        [KeyDescription("GatewayAddress")]
        public string GatewayAddress => _keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("GatewayAddress", StringComparison.OrdinalIgnoreCase))?.Value;

        [KeyDescription("HideTrayIcon")]
        public int HideTrayIcon => ValueConverter.ToInt32(_keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("HideTrayIcon", StringComparison.OrdinalIgnoreCase))?.Value);

        [KeyDescription("RetryInterval")]
        public int RetryInterval => ValueConverter.ToInt32OrDefault(_keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("RetryInterval", StringComparison.OrdinalIgnoreCase))?.Value, 180);

        [KeyDescription("Server")]
        public string Server => _keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("Server", StringComparison.OrdinalIgnoreCase))?.Value;

        [KeyDescription("ShowLabelIconsInXP")]
        public int ShowLabelIconsInXP => ValueConverter.ToInt32(_keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("ShowLabelIconsInXP", StringComparison.OrdinalIgnoreCase))?.Value);

        [KeyDescription("Token")]
        public string Token => _keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("Token", StringComparison.OrdinalIgnoreCase))?.Value;

        [KeyDescription("TrustNetworkAddress")]
        public string TrustNetworkAddress => _keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("TrustNetworkAddress", StringComparison.OrdinalIgnoreCase))?.Value;

        [KeyDescription("TrustNetworkDiagnostics")]
        public int TrustNetworkDiagnostics => ValueConverter.ToInt32(_keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("TrustNetworkDiagnostics", StringComparison.OrdinalIgnoreCase))?.Value);

        [KeyDescription("UseDPAPIToken")]
        public int UseDPAPIToken => ValueConverter.ToInt32(_keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("UseDPAPIToken", StringComparison.OrdinalIgnoreCase))?.Value);

        [KeyDescription("UseStandardTrayUI")]
        public int UseStandardTrayUI => ValueConverter.ToInt32(_keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("UseStandardTrayUI", StringComparison.OrdinalIgnoreCase))?.Value);

        [KeyDescription("WSFedMode")]
        public int? WsFedMode => _keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("WSFedMode", StringComparison.OrdinalIgnoreCase))?.Value.ToNullableInt32();

        [KeyDescription("XSwitch")]
        public string XSwitch => _keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("XSwitch", StringComparison.OrdinalIgnoreCase))?.Value;

        [KeyDescription("IdentityProviderHost")]
        public string IdentityProviderHost => _keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("IdentityProviderHost", StringComparison.OrdinalIgnoreCase))?.Value;

        [KeyDescription("KeepEncrypted")]
        public int? KeepEncrypted => _keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("KeepEncrypted", StringComparison.OrdinalIgnoreCase))?.Value.ToNullableInt32();

        [KeyDescription("LftLinkDetection")]
        public int? LftLinkDetection => _keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("LftLinkDetection", StringComparison.OrdinalIgnoreCase))?.Value.ToNullableInt32();

        [KeyDescription("DemTextDetection")]
        public int? DemTextDetection => _keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("DemTextDetection", StringComparison.OrdinalIgnoreCase))?.Value.ToNullableInt32();

        [KeyDescription("LargeFileAttach")]
        public int? LargeFileAttach => _keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("LargeFileAttach", StringComparison.OrdinalIgnoreCase))?.Value.ToNullableInt32();

        [KeyDescription("LargeFileBar")]
        public int? LargeFileBar => _keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("LargeFileBar", StringComparison.OrdinalIgnoreCase))?.Value.ToNullableInt32();

        [KeyDescription("LargeFileMaxKB")]
        public uint? LargeFileMaxKB => _keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("LargeFileMaxKB", StringComparison.OrdinalIgnoreCase))?.Value.ToNullableUInt32();

        [KeyDescription("LargeFileMinKB")]
        public uint? LargeFileMinKB => _keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("LargeFileMinKB", StringComparison.OrdinalIgnoreCase))?.Value.ToNullableUInt32();

        [KeyDescription("LargeFileMode")]
        public int? LargeFileMode => _keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("LargeFileMode", StringComparison.OrdinalIgnoreCase))?.Value.ToNullableInt32();

        [KeyDescription("MaxConcurrentUploads")]
        public int MaxConcurrentUploads => ValueConverter.ToInt32(_keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("MaxConcurrentUploads", StringComparison.OrdinalIgnoreCase))?.Value);

        [KeyDescription("MinimumSizeKB")]
        public uint? MinimumSizeKB => _keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("MinimumSizeKB", StringComparison.OrdinalIgnoreCase))?.Value.ToNullableUInt32();

        [KeyDescription("OutlookAddin")]
        public int OutlookAddin => ValueConverter.ToInt32(_keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("OutlookAddin", StringComparison.OrdinalIgnoreCase))?.Value);

        [KeyDescription("OutlookAddinIdCheck")]
        public int? OutlookAddinIdCheck => _keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("OutlookAddinIdCheck", StringComparison.OrdinalIgnoreCase))?.Value.ToNullableInt32();

        [KeyDescription("OutlookCategoriesColor")]
        public int? OutlookCategoriesColor => _keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("OutlookCategoriesColor", StringComparison.OrdinalIgnoreCase))?.Value.ToNullableInt32();

        [KeyDescription("OutlookDisableCategories")]
        public int? OutlookDisableCategories => _keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("OutlookDisableCategories", StringComparison.OrdinalIgnoreCase))?.Value.ToNullableInt32();

        [KeyDescription("OutlookDisableCategoriesForLabels")]
        public string OutlookDisableCategoriesForLabels => _keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("OutlookDisableCategoriesForLabels", StringComparison.OrdinalIgnoreCase))?.Value;

        [KeyDescription("OutlookErrorLevel")]
        public int OutlookErrorLevel => ValueConverter.ToInt32(_keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("OutlookErrorLevel", StringComparison.OrdinalIgnoreCase))?.Value);

        [KeyDescription("OutlookForward")]
        public int OutlookForward => ValueConverter.ToInt32(_keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("OutlookForward", StringComparison.OrdinalIgnoreCase))?.Value);

        /// <summary>
        /// The fallback argument here is 600.
        /// </summary>
        [KeyDescription("PolicyCheckInSeconds")]
        public int PolicyCheckInSeconds => ValueConverter.ToInt32OrDefault(_keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("PolicyCheckInSeconds", StringComparison.OrdinalIgnoreCase))?.Value, 600); // 10 minutes - 600 seconds

        [KeyDescription("OutlookMatchSenderAddress")]
        public int? OutlookMatchSenderAddress => _keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("OutlookMatchSenderAddress", StringComparison.OrdinalIgnoreCase))?.Value.ToNullableInt32();

        [KeyDescription("OutlookRestrictionsButton")]
        public int? OutlookRestrictionsButton => _keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("OutlookRestrictionsButton", StringComparison.OrdinalIgnoreCase))?.Value.ToNullableInt32();

        [KeyDescription("OutlookPendingRequestsButton")]
        public int OutlookPendingRequestsButton => ValueConverter.ToInt32(_keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("OutlookPendingRequestsButton", StringComparison.OrdinalIgnoreCase))?.Value);

        [KeyDescription("OutlookSentPackagesButton")]
        public int? OutlookSentPackagesButton => _keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("OutlookSentPackagesButton", StringComparison.OrdinalIgnoreCase))?.Value.ToNullableInt32();

        [KeyDescription("RetryAttempts")]
        public int RetryAttempts => ValueConverter.ToInt32OrDefault(_keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("RetryAttempts", StringComparison.OrdinalIgnoreCase))?.Value, 3);

        [KeyDescription("OutlookRbpButton")]
        public int? OutlookRbpButton => _keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("OutlookRbpButton", StringComparison.OrdinalIgnoreCase))?.Value.ToNullableInt32();

        [KeyDescription("LftAttachManifest")]
        public int? LftAttachManifest => _keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("LftAttachManifest", StringComparison.OrdinalIgnoreCase))?.Value.ToNullableInt32();

        [KeyDescription("LftStorage")]
        public string LftStorage => _keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("LftStorage", StringComparison.OrdinalIgnoreCase))?.Value;

        /// <summary>
        /// Reads the same entry as Server. It is true only when that entry exists with a non-empty
        /// Value, so a value made only of spaces still counts as present.
        /// </summary>
        public bool ServerKeyExists => !string.IsNullOrEmpty(_keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("server", StringComparison.OrdinalIgnoreCase))?.Value);

        /// <summary>
        /// Not part of the snapshot. Its value is whatever the switch key reports at the time of
        /// the call.
        /// </summary>
        public bool FeatureKeyExists => _switchKey.FeatureExists;

        /// <summary>
        /// Location of the switch key itself. Individual entries carry their own Location, which
        /// ExpectedKeys and UnexpectedKeys report instead.
        /// </summary>
        public string ObrabexLocation => _switchKey.Location;

        public IFeatureToggle FeatureToggle { get; }

        public DomainKeys DomainKeys { get; }

        /// <summary>
        /// Runs reflection on every call and returns one KeyProperties for each attributed
        /// property, with the attribute's name and description, the current value and the entry's
        /// location. The order follows GetProperties, which .NET does not guarantee to be
        /// declaration order.
        /// </summary>
        public IEnumerable<KeyProperties> ExpectedKeys()
        {
            // Only public properties that carry KeyDescription are listed. ServerKeyExists,
            // FeatureKeyExists, ObrabexLocation, FeatureToggle and DomainKeys have no attribute
            // and are left out.
            return GetType().GetProperties()
                            .Select(p => new { PropertyInfo = p, KeyDescription = p.GetCustomAttribute<KeyDescription>() })
                            .Where(prop => prop.KeyDescription != null)
                            .Select(x =>
                            {
                                // Matching here ignores case between the registry name and the
                                // attribute name, as the properties do. An entry stored as
                                // "DeviceID" is therefore found for the attribute "DeviceId".
                                var obrabexLocation = _keys.SwitchKeys.FirstOrDefault(y => y.KeyName.Equals(x.KeyDescription.Name, StringComparison.OrdinalIgnoreCase))?.Location ?? string.Empty;
                                // The getter is invoked only when a matching entry has a non-empty
                                // location. For example, if RetryInterval is absent, the value is
                                // null even though the property itself would return its fallback
                                // of 180. If the entry holds "60", the getter returns 60 and the
                                // value is "60".
                                var propertyValue = string.IsNullOrEmpty(obrabexLocation) ? null : x.PropertyInfo.GetValue(this)?.ToString();

                                return new KeyProperties(x.KeyDescription.Name, propertyValue, x.KeyDescription.Description, obrabexLocation);
                            })
                            .ToArray();
        }

        public IEnumerable<KeyProperties> UnexpectedKeys()
        {
            // ExpectedKeys returns an array, so the reflection runs once here and not again for
            // each registry entry tested by Any below.
            var expectedKeys = ExpectedKeys();

            // The same case-insensitive comparison applies, so an entry whose name differs from
            // its attribute only by case is not listed as unexpected.
            return _keys.SwitchKeys.Where(regKey => !expectedKeys.Any(expKey => string.Equals(expKey.Name, regKey.KeyName, StringComparison.OrdinalIgnoreCase)))
                .Select(x => new KeyProperties(x.KeyName, x.Value, string.Empty, x.Location))
                .ToArray();
        }

        /// <summary>
        /// Uses only the callbacks of the request, not its key name or target value. It opens the
        /// switch key and makes sure a "Features" subkey exists under it, reporting success once
        /// that call succeeds.
        /// </summary>
        public void WriteFeatureKey(RequestKeyChange requestKeyChange)
        {
            // Open returns a result with success and failure branches. A failure to open goes
            // straight to the exception handler, and CreateSubKey is not called.
            _switchKey.Open()
                .Match(key =>
                    {
                        CreateSubKey(requestKeyChange, key);
                    },
                    exception =>
                    {
                        KeyChangeExceptionHandler(requestKeyChange, exception);
                    });
        }

        /// <summary>
        /// Changes a single value under the opened switch key. The snapshot in _keys is not
        /// refreshed, so the properties of this instance still show the old value afterwards.
        /// </summary>
        public void WriteObrabexKey(RequestKeyChange requestKeyChange)
        {
            _switchKey.Open()
                      .Match(key =>
                             {
                                 CommitChange(requestKeyChange, key);
                             },
                             exception =>
                             {
                                 KeyChangeExceptionHandler(requestKeyChange, exception);
                             });
        }

        /// <summary>
        /// The request is dispatched by type. IsString is tested first, so a request that is
        /// flagged as both is written as a string. If neither flag is set, nothing is written and
        /// no callback runs before the key is disposed.
        /// </summary>
        void CommitChange(RequestKeyChange requestKeyChange, RegistryKey key)
        {
            if (requestKeyChange.IsString)
            {
                // The string path takes the value from ChangeTo, while the DWORD path below takes
                // it from ChangeToDword. Each path's success or failure goes to the callbacks
                // once.
                new KeyChange<string>(requestKeyChange.KeyToChange, requestKeyChange.ChangeTo, key)
                    .CommitString()
                    .Match(newValue =>
                           {
                               requestKeyChange.OnSuccess();
                           },
                           exception =>
                           {
                               KeyChangeExceptionHandler(requestKeyChange, exception);
                           });
            }
            else if (requestKeyChange.IsDword)
            {
                // Commits a 32-bit unsigned value, which matches the registry DWORD type used by
                // Microsoft.Win32.
                new KeyChange<uint>(requestKeyChange.KeyToChange, requestKeyChange.ChangeToDword, key)
                    .CommitDword()
                    .Match(newValue =>
                           {
                               requestKeyChange.OnSuccess();
                           },
                           exception =>
                           {
                               KeyChangeExceptionHandler(requestKeyChange, exception);
                           });
            }

            // Runs after either branch, whatever its outcome, so the handle opened in
            // WriteObrabexKey is released here. The ?. skips the call when key is null.
            key?.Dispose();
        }

        /// <summary>
        /// The subkey result passed to the success branch is not used. Only success or failure is
        /// reported back to the request.
        /// </summary>
        void CreateSubKey(RequestKeyChange requestKeyChange, RegistryKey key)
        {
            _switchKey.CreateSubKey(key, "Features")
                                        .Match(subKey =>
                                               {
                                                   requestKeyChange.OnSuccess();
                                               },
                                               exception =>
                                               {
                                                   KeyChangeExceptionHandler(requestKeyChange, exception);
                                               });
        }

        /// <summary>
        /// Shared by every write path, whether opening, committing or creating the subkey failed.
        /// Only SecurityException is routed to OnAccessDenied. Any other exception type, including
        /// access errors of other types, goes to OnException.
        /// </summary>
        void KeyChangeExceptionHandler(RequestKeyChange requestKeyChange, Exception exception)
        {
            if (exception is System.Security.SecurityException)
            {
                requestKeyChange.OnAccessDenied(exception);
            }
            else
            {
                requestKeyChange.OnException(exception);
            }
        }
    }
}
