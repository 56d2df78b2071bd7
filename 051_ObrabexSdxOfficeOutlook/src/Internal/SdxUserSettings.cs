extern alias SdxCommon;
using Key = SdxCommon::Obrabex.Sdx.Common.Key;
using RegistryWow64Option = SdxCommon::Obrabex.Sdx.Common.RegistryWow64Option;
using SdxRegistryKey = SdxCommon::Obrabex.Sdx.Common.SdxRegistryKey;
using Obrabex.Libraries.MachineEnvironments.Settings;
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

namespace Obrabex.Sdx.Office.Outlook.Internal
{
    /// <summary>
    /// Settings are read from the registry once per name and then served from a static cache for
    /// the process lifetime.
    /// </summary>
    internal static class SdxUserSettings
    {
        public static IntRange RetryAttemptsRange = new IntRange(1, 50);

        public static int DefaultRetryAttempts = 3;

        public static TimeSpan DefaultRetryInterval = TimeSpan.FromSeconds(180);

        private static Dictionary<string, object> _cachedEntries = new Dictionary<string, object>();

        /// <summary>
        /// Clamps to the inclusive range; with 1..50, 0 becomes 1 and 99 becomes 50.
        /// </summary>
        private static int GetValueInRange(int value, IntRange range)
        {
            if (value < range.Minimum)
            {
                return range.Minimum;
            }

            if (value > range.Maximum)
            {
                return range.Maximum;
            }

            return value;
        }

        private static object readSetting(
            string name, object defaultValue,
            bool allowUserOverride,
            string baseKey = SettingsKeyNames.BaseKey)
        {
            // The cache key is the value name only, so the same name read under another base key,
            // default or override flag returns the first cached result.
            if (!_cachedEntries.ContainsKey(name))
            {
                // A 4-byte pointer means a 32-bit process, where registry redirection differs, so
                // each bitness uses its own lookup.
                object realValue = IntPtr.Size == 4
                    ? readSetting32(name, defaultValue, allowUserOverride, baseKey)
                    : readSetting64(name, defaultValue, allowUserOverride, baseKey);

                try
                {
                    // Add throws if another thread cached the name between the check and here; the
                    // first stored value wins.
                    _cachedEntries.Add(name, realValue);
                }
                catch (ArgumentException)
                {
                    // This exception indicates potential concurrency issues and race conditions
                    // and so to address it we dont overwrite the existing value in the cache.
                    return _cachedEntries[name];
                }
            }

            return _cachedEntries[name];
        }

        private static void writeSetting(string name, object value, RegistryValueKind valueKind)
        {
            // Writes always go to the per-user key; the cached entry is dropped so the next read
            // sees the registry again (a machine value still wins).
            RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Obrabex\Switch", true)
                              ?? Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Obrabex\Switch");

            if (key != null)
            {
                key.SetValue(name, value, valueKind);
                key.Close();
            }

            _cachedEntries.Remove(name);
        }

        /// <summary>
        /// Lookup order is HKLM, then HKCU only if user override is allowed, then
        /// HKEY_USERS\.Default, then the default value.
        /// </summary>
        private static object readSetting32(
            string name,
            object defaultValue,
            bool allowUserOverride,
            string baseKey = SettingsKeyNames.BaseKey)
        {
            object value;

            // check HKEY_LOCAL_MACHINE first
            using (RegistryKey localMachineKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\" + baseKey))
            {
                if (localMachineKey != null)
                {
                    value = localMachineKey.GetValue(name);
                    if (value != null)
                    {
                        return value;
                    }
                }
            }

            // is HKEY_CURRENT_USER allowed as a fall back at this stage?
            if (!allowUserOverride)
            {
                return defaultValue;
            }

            // next check HKEY_CURRENT_USER
            using (RegistryKey currentUserKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\" + baseKey))
            {
                if (currentUserKey != null)
                {
                    value = currentUserKey.GetValue(name);
                    if (value != null)
                    {
                        return value;
                    }
                }
            }

            // finally fall back to HKEY_USERS\.Default
            using (RegistryKey localMachineUsersKey = Microsoft.Win32.Registry.Users.OpenSubKey(Path.Combine(".Default", "Software\\" + baseKey)))
            {
                if (localMachineUsersKey != null)
                {
                    value = localMachineUsersKey.GetValue(name);
                    if (value != null)
                    {
                        return value;
                    }
                }
            }

            return defaultValue;
        }

        private static object readSetting64(
            string name,
            object defaultValue,
            bool allowUserOverride,
            string baseKey = SettingsKeyNames.BaseKey)
        {
            // Both the WOW6432Node and plain paths are tried so a value written by either 32-bit
            // or 64-bit tooling is found.
            const string native64BitBaseKey = @"HKEY_LOCAL_MACHINE\Software\WOW6432Node";
            const string native32BitBaseKey = @"HKEY_LOCAL_MACHINE\Software";

            // check HKEY_LOCAL_MACHINE first
            object value = Microsoft.Win32.Registry.GetValue(native64BitBaseKey + @"\" + baseKey, name, null);
            if (value != null)
            {
                return value;
            }

            // Machine values are checked before user values, so an HKLM setting cannot be
            // overridden per user.
            value = Microsoft.Win32.Registry.GetValue(native32BitBaseKey + @"\" + baseKey, name, null);
            if (value != null)
            {
                return value;
            }

            // is HKEY_CURRENT_USER allowed as a fall back?
            if (!allowUserOverride)
            {
                return defaultValue;
            }

            const string hkcu64BitBaseKey = @"HKEY_CURRENT_USER\Software\WOW6432Node";
            const string hkcu32BitBaseKey = @"HKEY_CURRENT_USER\Software";

            // check HKEY_CURRENT_USER
            value = Microsoft.Win32.Registry.GetValue(hkcu64BitBaseKey + @"\" + baseKey, name, null);
            if (value != null)
            {
                return value;
            }

            value = Microsoft.Win32.Registry.GetValue(hkcu32BitBaseKey + @"\" + baseKey, name, null);
            if (value != null)
            {
                return value;
            }

            // not found in HKCU or HKLM and not falling back to HKU so return default value
            return defaultValue;
        }

        /// <summary>
        ///     Read a registry setting
        /// </summary>
        /// <param name="name">Name of the registry setting</param>
        /// <param name="defaultValue">The default value</param>
        /// <param name="allowUserOverride">True if per user override will be verified, otherwise false</param>
        /// <param name="baseKey">Obrabex registry base key</param>
        /// <returns>Registry setting</returns>
        public static int Read(
            string name,
            int defaultValue,
            bool allowUserOverride,
            string baseKey = SettingsKeyNames.BaseKey)
        {
            // Convert.ToInt32 also accepts string values, so a REG_SZ such as "5" reads as 5;
            // non-numeric text throws FormatException.
            return Convert.ToInt32(readSetting(name, defaultValue, allowUserOverride, baseKey));
        }

        /// <summary>
        ///     Read a registry setting
        /// </summary>
        /// <param name="name">Name of the registry setting</param>
        /// <param name="defaultValue">The default value</param>
        /// <param name="allowUserOverride">True if per user override will be verified, otherwise false</param>
        /// <returns>Registry setting</returns>
        public static string Read(string name, string defaultValue, bool allowUserOverride)
        {
            // A null default would make ToString throw when nothing is found.
            return readSetting(name, defaultValue, allowUserOverride).ToString();
        }

        /// <summary>
        ///     Gets the registry set 'Diagnostics'
        ///     This setting is read once and cached for the lifetime of the addin instance.
        /// </summary>
        public static int Diagnostics
        {
            get => Read(SettingsKeyNames.Diagnostics, 0, true);
            set => writeSetting(SettingsKeyNames.Diagnostics, value, RegistryValueKind.DWord);
        }

        /// <summary>
        /// Gets or sets the registry setting 'RetryAttempts'
        /// </summary>
        public static int RetryAttempts
        {
            // The clamp applies only on read; the setter stores any value unchecked.
            get => GetValueInRange(
                Read(SettingsKeyNames.RetryAttempts, DefaultRetryAttempts, true),
                RetryAttemptsRange);
            set => writeSetting(SettingsKeyNames.RetryAttempts, value, RegistryValueKind.DWord);
        }

        /// <summary>
        /// Gets or sets the registry setting 'RetryInterval'
        /// </summary>
        public static TimeSpan RetryInterval
        {
            // The value is whole seconds; the default of 180 seconds is passed as the int 180.
            get => TimeSpan.FromSeconds(
                Convert.ToDouble(
                    Read(SettingsKeyNames.RetryInterval, Convert.ToInt32(DefaultRetryInterval.TotalSeconds), true)));
            // TotalSeconds is a double stored as a DWord.
            set => writeSetting(SettingsKeyNames.RetryInterval, value.TotalSeconds, RegistryValueKind.DWord);
        }

        /// <summary>
        /// Gets the retry interval registry setting for a particular retry attempt.
        /// </summary>
        /// <param name="retryCount">The count of the retry attempt</param>
        /// <returns>Registry setting retry interval or null if the retry attempt is out of range</returns>
        public static TimeSpan? GetRetryInterval(int retryCount)
        {
            // Attempt numbers from 0 up to and including RetryAttempts get an interval; every
            // valid attempt gets the same interval.
            if (retryCount < 0 || RetryAttempts < retryCount)
            {
                return null;
            }

            return RetryInterval;
        }

        /// <summary>
        /// Gets if registry setting 'DLExpandTrace' is Enabled
        /// </summary>
        public static bool DLExpandTrace => Read(SettingsKeyNames.DLExpandTrace, 0, true) == 1;

        /// <summary>
        /// Gets if registry setting 'IngestTrace' is Enabled
        /// </summary>
        public static bool IngestTrace => Read(SettingsKeyNames.IngestTrace, 0, true) == 1;

        /// <summary>
        /// Gets the registry setting 'RegRetryIntervals'. Limited to Software\Obrabex\Switch since it has a policy applied to
        ///     that key
        /// </summary>
        public static string RegRetryIntervals => Read(SettingsKeyNames.RegRetryIntervals, string.Empty, false);

        /// <summary>
        /// Gets the registry setting 'EntryCacheMins'. This is limited to the local machine.
        /// </summary>
        public static int EntryCacheTimeMins => Read(SettingsKeyNames.EntryCacheSecs, 0, false);

        /// <summary>
        /// Gets the registry setting 'ListCacheMins'. This is limited to the local machine.
        /// </summary>
        public static int ListCacheTimeMins => Read(SettingsKeyNames.ListCacheSecs, 0, false);

        /// <summary>
        /// Gets or sets the registry setting 'OutlookMessageProtection'. Limited to Software\Obrabex\Switch since it has a policy applied to
        ///     that key
        /// </summary>
        public static bool AutomaticDecryption
        {
            get => Read(SettingsKeyNames.AutomaticDecryption, 0, true) == 1;
            set => writeSetting(SettingsKeyNames.AutomaticDecryption, value, RegistryValueKind.DWord);
        }

        /// <summary>
        /// Get the Entry cache timeout as a timespan. Defaults to 21 days if not set.
        /// </summary>
        /// <summary>1 to 4 pick a trace level; anything else turns logging off.</summary>
        public static int LoggingLevel => Read(SettingsKeyNames.LoggingLevel, 0, true);

        /// <summary>The distribution-list expansion timeout; null (the expander's own default) when not set.</summary>
        public static TimeSpan? GetExpansionTimeout()
        {
            var seconds = Read(SettingsKeyNames.ExpansionTimeout, 0, true);
            return seconds > 0 ? TimeSpan.FromSeconds(seconds) : (TimeSpan?)null;
        }

        public static TimeSpan GetEntryCacheTimeSpan()
        {
            // Zero or negative means unset and falls back to 21 days; 60 gives one hour.
            if (EntryCacheTimeMins > 0)
            {
                return TimeSpan.FromMinutes(EntryCacheTimeMins);
            }

            return TimeSpan.FromDays(21);
        }

        /// <summary>
        /// Get the List cache timeout as a timespan. Defaults to 5 days if not set.
        /// </summary>
        public static TimeSpan GetListCacheTimeout()
        {
            // Zero or negative means unset and falls back to 5 days.
            if (ListCacheTimeMins > 0)
            {
                return TimeSpan.FromMinutes(ListCacheTimeMins);
            }

            return TimeSpan.FromDays(5);
        }

        /// <summary>
        /// Gets the registry setting 'InstallLocation'. This is not an editable setting.
        /// </summary>
        public static string InstallLocation
        {
            get
            {
                // The 32-bit registry view is read explicitly, so this ignores the process bitness
                // and bypasses the settings cache.
                using (SdxRegistryKey localMachineKey =
                    SdxRegistryKey.OpenBaseKey(Key.HKEY_LOCAL_MACHINE, RegistryWow64Option.KEY_WOW64_32KEY))
                {
                    using (SdxRegistryKey key = localMachineKey.OpenSubKey(@"Software\Obrabex\Switch"))
                    {
                        // Throws NullReferenceException if the Switch key does not exist.
                        return (string)key.GetValue("InstallLocation", string.Empty);
                    }
                }
            }
        }
    }
}
