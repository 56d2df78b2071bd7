/*
 * Exposes the current user's switch registry values as typed, nullable properties. The constructor
 * asks the injected switch key to load every value into _keys once. Each property then searches
 * that in-memory list by name, ignoring case, and converts the text. The write methods open or
 * create the registry key and commit one value straight to it; they never touch _keys. A write
 * therefore shows up in the properties only on a new instance. ExpectedKeys and UnexpectedKeys
 * split the loaded entries into those backed by a KeyDescription-tagged property and the rest.
 */
using Obrabex.Libraries.Registrar.Attribute;
using Obrabex.Libraries.Registrar.Converter;
using Obrabex.Libraries.Registrar.Models;
using Obrabex.Libraries.Registrar.Modifiers;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Obrabex.Libraries.Registrar.CurrentUser
{
    public sealed class CurrentUserSettings : ICurrentUserSettings
    {
        /// <summary>
        /// Used once in the constructor to load values and again by every write method to open or
        /// create the key.
        /// </summary>
        private readonly ICurrentUserSwitchKey _switchKey;
        /// <summary>
        /// Filled only by the constructor's RegistryValues call; every property and both key
        /// listings read from this snapshot.
        /// </summary>
        private readonly ObrabexKeys _keys = new ObrabexKeys();

        /// <summary>
        /// Every property follows this pattern: the first loaded entry whose name matches, ignoring
        /// case, wins over any duplicates, and a missing entry gives null rather than an exception.
        /// </summary>
        [KeyDescription("WSFedMode")]
        public int? WsFedMode => _keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("WSFedMode", StringComparison.OrdinalIgnoreCase))?.Value.ToNullableInt32();

        [KeyDescription("DeviceCookie")]
        public string DeviceCookie => _keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("DeviceCookie", StringComparison.OrdinalIgnoreCase))?.Value;

        [KeyDescription("GCResult")]
        public string GcResult => _keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("GCResult", StringComparison.OrdinalIgnoreCase))?.Value;

        [KeyDescription("IdpResult")]
        public string IdpResult => _keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("IdpResult", StringComparison.OrdinalIgnoreCase))?.Value;

        [KeyDescription("LoggingLevel")]
        public int? LogLevel => _keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("LoggingLevel", StringComparison.OrdinalIgnoreCase))?.Value.ToNullableInt32();

        [KeyDescription("LargeFileAttach")]
        public int? LargeFileAttach => _keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("LargeFileAttach", StringComparison.OrdinalIgnoreCase))?.Value.ToNullableInt32();

        [KeyDescription("LargeFileBar")]
        public int? LargeFileBar => _keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("LargeFileBar", StringComparison.OrdinalIgnoreCase))?.Value.ToNullableInt32();

        /// <summary>
        /// The size limits convert to unsigned values, unlike the mode and flag properties, which
        /// convert to int.
        /// </summary>
        [KeyDescription("LargeFileMaxKB")]
        public uint? LargeFileMaxKB => _keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("LargeFileMaxKB", StringComparison.OrdinalIgnoreCase))?.Value.ToNullableUInt32();

        [KeyDescription("LargeFileMinKB")]
        public uint? LargeFileMinKB => _keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("LargeFileMinKB", StringComparison.OrdinalIgnoreCase))?.Value.ToNullableUInt32();

        [KeyDescription("LargeFileMode")]
        public int? LargeFileMode => _keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("LargeFileMode", StringComparison.OrdinalIgnoreCase))?.Value.ToNullableInt32();

        [KeyDescription("OutlookRbpButton")]
        public int? OutlookRbpButton => _keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("OutlookRbpButton", StringComparison.OrdinalIgnoreCase))?.Value.ToNullableInt32();

        [KeyDescription("OutlookRestrictionsButton")]
        public int? OutlookRestrictionsButton => _keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("OutlookRestrictionsButton", StringComparison.OrdinalIgnoreCase))?.Value.ToNullableInt32();

        [KeyDescription("OutlookSentPackagesButton")]
        public int? OutlookSentPackagesButton => _keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("OutlookSentPackagesButton", StringComparison.OrdinalIgnoreCase))?.Value.ToNullableInt32();

        [KeyDescription("NoExpandCount")]
        public uint? NoExpandCount => _keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("NoExpandCount", StringComparison.OrdinalIgnoreCase))?.Value.ToNullableUInt32();

        [KeyDescription("NoExpandList")]
        public string NoExpandList => _keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("NoExpandList", StringComparison.OrdinalIgnoreCase))?.Value;

        [KeyDescription("OutlookCategoriesColor")]
        public int? OutlookCategoriesColor => _keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("OutlookCategoriesColor", StringComparison.OrdinalIgnoreCase))?.Value.ToNullableInt32();

        [KeyDescription("OutlookDisableCategories")]
        public int? OutlookDisableCategories => _keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("OutlookDisableCategories", StringComparison.OrdinalIgnoreCase))?.Value.ToNullableInt32();

        [KeyDescription("OutlookDisableCategoriesForLabels")]
        public string OutlookDisableCategoriesForLabels => _keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("OutlookDisableCategoriesForLabels", StringComparison.OrdinalIgnoreCase))?.Value;

        [KeyDescription("LftLinkDetection")]
        public int? LftLinkDetection => _keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("LftLinkDetection", StringComparison.OrdinalIgnoreCase))?.Value.ToNullableInt32();

        [KeyDescription("DemTextDetection")]
        public int? DemTextDetection => _keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("DemTextDetection", StringComparison.OrdinalIgnoreCase))?.Value.ToNullableInt32();

        [KeyDescription("AnonymousSend")]
        public int? AnonymousSend => _keys.SwitchKeys.FirstOrDefault(e => e.KeyName.Equals("AnonymousSend", StringComparison.OrdinalIgnoreCase))?.Value.ToNullableInt32();

        /// <summary>
        /// Loading happens here, before any property is read, so a property read on a fresh
        /// instance already sees the registry contents.
        /// </summary>
        internal CurrentUserSettings(ICurrentUserSwitchKey switchKey)
        {
            _switchKey = switchKey;

            _switchKey.RegistryValues(_keys);
        }

        public void WriteDeviceCookie(string deviceCookie)
        {
            // MatchSome runs the write only when OpenOrCreate yields a key; otherwise the call
            // returns without writing or reporting anything.
            _switchKey.OpenOrCreate().MatchSome(key =>
            {
                new KeyChange<string>("DeviceCookie", deviceCookie, key).CommitString();
            });
        }

        public void WriteGlobalCatalog(string gcResult)
        {
            _switchKey.OpenOrCreate().MatchSome(key =>
            {
                new KeyChange<string>("GCResult", gcResult, key).CommitString();
            });
        }

        public void WriteIdpResult(string idpResult)
        {
            _switchKey.OpenOrCreate().MatchSome(key =>
            {
                new KeyChange<string>("IdpResult", idpResult, key).CommitString();
            });
        }

        /// <summary>
        /// Stored as a DWORD, while LogLevel reads the same entry back as a nullable int.
        /// </summary>
        public void WriteLogLevel(uint logLevel)
        {
            _switchKey.OpenOrCreate().MatchSome(key =>
            {
                new KeyChange<uint>("LoggingLevel", logLevel, key).CommitDword();
            });
        }

        public IEnumerable<KeyProperties> ExpectedKeys()
        {
            // Reflection picks up only public properties carrying KeyDescription. Each value is
            // read through its getter and turned into a string, so a missing entry becomes a null
            // value. ToArray makes the reflection and getter calls run once.
            return GetType().GetProperties()
                .Select(p => new { PropertyInfo = p, KeyDescription = p.GetCustomAttribute<KeyDescription>() })
                .Where(prop => prop.KeyDescription != null)
                .Select(x => new KeyProperties(x.KeyDescription.Name, x.PropertyInfo.GetValue(this)?.ToString(), x.KeyDescription.Description, FindRegKeyLocation(x.KeyDescription.Name)))
                .ToArray();
        }

        public IEnumerable<KeyProperties> UnexpectedKeys()
        {
            var expectedKeys = ExpectedKeys();

            // Names are matched with exact string equality against the expected names, and the
            // description is left empty because no attribute backs these entries.
            return _keys.SwitchKeys
                .Where(regKey => !expectedKeys.Any(expKey => expKey.Name == regKey.KeyName))
                .Select(x => new KeyProperties(x.KeyName, x.Value, string.Empty, x.Location))
                .ToArray();
        }

        /// <summary>
        /// Returns the location of the first loaded entry with exactly this name, or an empty
        /// string when there is none.
        /// </summary>
        private string FindRegKeyLocation(string keyName) => _keys.SwitchKeys.FirstOrDefault( x => x.KeyName == keyName )?.Location ?? string.Empty;
    }
}
