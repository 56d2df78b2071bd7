/*
 * Reads Switch settings from the registry, letting machine-wide values win over per-user ones, and
 * exposes them as typed static properties. Each property goes through Read, which picks the 32- or
 * 64-bit lookup order by pointer size and converts the raw value; some integer settings are then
 * clamped into fixed ranges. Only RetryInterval and RetryAttempts can be written, and writes go to
 * the current user's key.
 */
using System;
using Microsoft.Win32;

namespace Obrabex.Libraries.MachineEnvironments.Settings
{
    public static class UserSettings
    {
        public static bool AdfsAutoReconnect
        {
            get
            {
                var value = Read("AdfsAutoReconnect", 0, true);
                // Only a stored 1 counts as on; 0, 2 or a missing value all give false.
                return value == 1;
            }
        }

        public static int AdfsAutoReconnectDelay
        {
            get
            {
                return Read("AdfsReconnectDelay", 10, true);
            }
        }

        public static int WSFedMode
        {
            get
            {
                return Read("WSFedMode", -1, true);
            }
        }

        /// <summary>
        /// Inclusive bounds applied by GetValueInRange; IntRange itself only checks that the
        /// minimum is below the maximum.
        /// </summary>
        public static readonly IntRange RetryAttemptsRange = new IntRange(1, 50);

        public static readonly IntRange MaxUploadsRange = new IntRange(1, 10);

        public static readonly IntRange RetryIntervalRange = new IntRange(1, 60);

        public static readonly int DefaultRetryAttempts = 3;

        public static readonly TimeSpan DefaultRetryInterval = TimeSpan.FromSeconds(180);

        public static readonly int DefaultMaxUploads = 4;

        public static int MaxUploads
        {
            get
            {
                // A stored 25 is clamped to 10 and a stored 0 to 1.
                return GetValueInRange(Read("MaxUploads", DefaultMaxUploads, true), MaxUploadsRange);
            }
        }

        public static string LftStorageUrl
        {
            get
            {
                // Passing false means only machine-wide keys are consulted; a missing value gives
                // an empty string.
                return Read("LftStorage", string.Empty, false);
            }
        }

        public static bool LftAttachManifest
        {
            get
            {
                var value = Read("LftAttachManifest", 0, false);
                return value == 1;
            }
        }

        public static TimeSpan RetryInterval
        {
            get
            {
                // Stored as whole seconds; with nothing stored the default is 180 seconds.
                return TimeSpan.FromSeconds(Convert.ToDouble(Read("RetryInterval", Convert.ToInt32(DefaultRetryInterval.TotalSeconds), true)));
            }

            set
            {
                // Writes to the current user's key, which Read consults only when no machine-wide
                // value exists, so a machine value hides what is written here.
                WriteSetting("RetryInterval", value.TotalSeconds, RegistryValueKind.DWord);
            }
        }

        public static int RetryAttempts
        {
            get
            {
                // Clamped into 1 to 50, so writing 0 reads back as 1.
                return GetValueInRange(Read("RetryAttempts", DefaultRetryAttempts, true), RetryAttemptsRange);
            }

            set
            {
                WriteSetting("RetryAttempts", value, RegistryValueKind.DWord);
            }
        }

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

        private static object ReadSetting(string name, object defaultValue, bool allowUserOverride, string baseKey = "Obrabex\\Switch")
        {
            // IntPtr.Size is 4 in a 32-bit process; any other size takes the 64-bit lookup that
            // also checks the WOW6432Node paths.
            return IntPtr.Size == 4 ? ReadSetting32(name, defaultValue, allowUserOverride, baseKey) : ReadSetting64(name, defaultValue, allowUserOverride, baseKey);
        }

        private static void WriteSetting(string name, object value, RegistryValueKind valueKind)
        {
            // Opens the key for writing, creating it if absent; the value kind is passed to
            // SetValue as given.
            var key = Registry.CurrentUser.OpenSubKey(@"Software\Obrabex\Switch", true) ?? Registry.CurrentUser.CreateSubKey(@"Software\Obrabex\Switch");

            if (key == null) return;

            key.SetValue(name, value, valueKind);
            key.Close();
        }

        private static object ReadSetting32(string name, object defaultValue, bool allowUserOverride, string baseKey = "Obrabex\\Switch")
        {
            // Lookup machine instance
            using (var lmKey = Registry.LocalMachine.OpenSubKey($@"Software\{baseKey}"))
            {
                // A machine value is returned first and ends the lookup, even when user overrides
                // are allowed.
                if (lmKey != null)
                {
                    var value = lmKey.GetValue(name);
                    if (value != null)
                    {
                        return value;
                    }
                }
            }

            if (!allowUserOverride)
            {
                return defaultValue;
            }

            // User-level lookups run only when allowUserOverride is true: first the current user,
            // then the .Default profile under HKEY_USERS.
            using (var cuKey = Registry.CurrentUser.OpenSubKey($@"Software\{baseKey}"))
            {
                if (cuKey != null)
                {
                    var value = cuKey.GetValue(name);
                    if (value != null)
                    {
                        return value;
                    }
                }
            }

            // Lookup user instance
            using (var cuKey = Registry.Users.OpenSubKey($@"{@".Default\Software\"}{baseKey}"))
            {
                if (cuKey != null)
                {
                    var value = cuKey.GetValue(name);
                    if (value != null)
                    {
                        return value;
                    }
                }
            }

            return defaultValue;
        }

        private static object ReadSetting64(string name, object defaultValue, bool allowUserOverride, string baseKey = "Obrabex\\Switch")
        {
            const string hklm = @"HKEY_LOCAL_MACHINE\Software\WOW6432Node";
            const string hklmu = @"HKEY_LOCAL_MACHINE\Software";

            // Lookup x64 machine instance
            var wowObject = Registry.GetValue(hklm + '\\' + baseKey, name, null);
            // Checks the WOW6432Node machine path before the plain machine path; Registry.GetValue
            // returns null here both when the key is missing and when the value is.
            if (wowObject != null)
            {
                return wowObject;
            }

            // Lookup machine instance
            var value = Registry.GetValue(hklmu + '\\' + baseKey, name, null);
            if (value != null)
            {
                return value;
            }

            if (!allowUserOverride)
            {
                return defaultValue;
            }

            // Unlike the 32-bit lookup there is no .Default profile step: after the two machine
            // paths come the current user's WOW6432Node and plain paths.
            const string hkcu = @"HKEY_CURRENT_USER\Software\WOW6432Node";
            const string hkcuu = @"HKEY_CURRENT_USER\Software";

            // Lookup x64 user instance
            var hkcuWow = Registry.GetValue(hkcu + '\\' + baseKey, name, null);
            if (hkcuWow != null)
            {
                return hkcuWow;
            }

            // Lookup user instance
            var hlkuValue = Registry.GetValue(hkcuu + '\\' + baseKey, name, null);
            if (hlkuValue != null)
            {
                return hlkuValue;
            }

            return defaultValue;
        }

        public static bool ExistsInLocalMachine(string name, string baseKey = "Obrabex\\Switch")
        {
            // Lookup x32/64 machine instance
            using (var lmKey = Registry.LocalMachine.OpenSubKey($@"Software\{baseKey}"))
            {
                // Checks only Software\baseKey in the process's own registry view, without the
                // WOW6432Node path used by ReadSetting64.
                return lmKey?.GetValue(name) != null;
            }
        }

        public static int Read(string name, int defaultValue, bool allowUserOverride, string baseKey = "Obrabex\\Switch")
        {
            var value = ReadSetting(name, defaultValue, allowUserOverride, baseKey);
            // Convert.ToInt32 handles DWORD values and numeric strings; a non-numeric string value
            // throws FormatException.
            return Convert.ToInt32(value);
        }

        public static string Read(string name, string defaultValue, bool allowUserOverride)
        {
            var value = ReadSetting(name, defaultValue, allowUserOverride);
            // Uses the default base key, and any stored value kind is turned into text with
            // ToString.
            return value.ToString();
        }
    }
}
