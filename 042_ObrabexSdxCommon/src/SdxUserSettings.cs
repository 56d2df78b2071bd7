using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using System.Text.RegularExpressions;

namespace Obrabex.Sdx.Common
{
    public class SettingsKeyNames
    {
        //When changing these values the corresponding WiX
        //configurations must be updated.
        //ADMPlatform\Source\Setup\SDXClient
        //ADMPlatform\Source\Setup\SDXAutoUpdater
        public const string BaseKey = @"Software\Obrabex\Switch";
        /// <summary>
        /// These are registry value names under BaseKey, shared with the setup, so renaming one
        /// changes which value is read.
        /// </summary>
        public const string MaxUploads = "MaxUploads";
        public const string RetryAttempts = "RetryAttempts";
        public const string RetryInterval = "RetryInterval";

        public const string ShowWelcome = "ShowWelcome";
        public const string AllowedIds = "AllowedLogins";
        public const string OutlookClientDisabled = "DisableClientOutlook";

        public const string UseStandardTrayUI = "UseStandardTrayUI";

        /// <summary>
        /// The constant's name and its value disagree; the stored value is read by
        /// DisableAutoSignIn.
        /// </summary>
        public const string SupportAutoSignIn = "DisableAutoSignIn";
    }

    public class IntRange
    {
        public IntRange(int min, int max)
        {
            // Equal bounds are rejected too, so a range always holds at least two values.
            if (min >= max)
                throw new ArgumentOutOfRangeException("Min must be less that max");

            Minimum = min;
            Maximum = max;
        }

        public int Minimum { get; private set; }
        public int Maximum { get; private set; }
    }

    public class SdxUserSettings
    {
        /// <summary>
        /// Stored values outside these ranges are clamped when read, not when written.
        /// </summary>
        public static IntRange RetryAttemptsRange = new IntRange(1, 50);
        public static IntRange MaxUploadsRange = new IntRange(1, 10);
        public static IntRange RetryIntervalRange = new IntRange(1, 60);

        public static int DefaultRetryAttempts = 3;
        /// <summary>
        /// 180 seconds is above RetryIntervalRange's maximum of 60, so when no value is stored the
        /// interval comes back as 60 seconds.
        /// </summary>
        public static TimeSpan DefaultRetryInterval = TimeSpan.FromSeconds(180);
        public static int DefaultMaxUploads = 4;

        /// <summary>
        /// Reads the specified setting from the registry
        /// </summary>
        /// <param name="name">The name of the setting to read</param>
        /// <param name="defaultValue">Value to return if the setting cannot be read</param>
        /// <returns>The value of the setting or the default value</returns>
        private static int Read(string name, int defaultValue, bool allowUserOverride)
        {
            // Convert.ToInt32 throws if the registry holds text that is not a number.
            return Convert.ToInt32(ReadSetting(name, defaultValue, allowUserOverride));
        }

        private static string Read(string name, string defaultValue, bool allowUserOverride)
        {
            return ReadSetting(name, defaultValue, allowUserOverride).ToString();
        }

        /// <summary>
        /// Returns the value if it's within the allowed range, or the closest value,
        /// for example if it's greater than the max, the max value will ber returned
        /// </summary>
        /// <param name="value">The value to test</param>
        /// <param name="range">The range the value should lie between</param>
        /// <returns>The value if it's within the range, else the closest value</returns>
        private static int GetValueInRange(int value, IntRange range)
        {
            // Values are clamped to the nearest bound, for example 0 gives 1 and 12 gives 10 for
            // MaxUploadsRange.
            if (value < range.Minimum)
                return range.Minimum;
            if (value > range.Maximum)
                return range.Maximum;

            return value;
        }

        /// <summary>
        /// Attempts to read the specified setting in this order
        ///     1. HKEY_LOCAL_MACHINE
        ///     2. HKEY_CURRENT_USER
        ///     3. HKEY_USERS\.Default
        /// and returns defaultValue if that fails
        /// </summary>
        /// <param name="name">The name of the setting to read</param>
        /// <param name="defaultValue">Default value</param>
        /// <returns>The setting value</returns>
        private static object ReadSetting(string name, object defaultValue, bool allowUserOverride)
        {
            object value;

            // A value under the local machine key always wins, so it cannot be overridden per
            // user.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(SettingsKeyNames.BaseKey))
            {
                if(key != null)
                {
                    value = key.GetValue(name);
                    if(value != null)
                    {
                        return value;
                    }
                }
            }

            // Without a user override only the local machine key counts; the user and default
            // profile keys are ignored.
            if (allowUserOverride == false)
            {
                return defaultValue;
            }

            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(SettingsKeyNames.BaseKey))
            {
                if (key != null)
                {
                    value = key.GetValue(name);
                    if (value != null)
                    {
                        return value;
                    }
                }
            }

            // Path.Combine joins with a backslash, which gives the .Default profile key path under
            // HKEY_USERS.
            string path = Path.Combine(".Default", SettingsKeyNames.BaseKey);
            using (RegistryKey key = Registry.Users.OpenSubKey(path))
            {
                if(key != null)
                {
                    value = key.GetValue(name);
                    if(value != null)
                    {
                        return value;
                    }
                }
            }

            return defaultValue;
        }

        /// <summary>
        /// Attempts to Write the specified setting to the 
        /// registry in HKCU\Software\Obrabex\Switch
        /// </summary>
        /// <param name="name">The name of the setting to write</param>
        /// <param name="value">The setting value</param>
        private static void WriteSetting(string name, object value, RegistryValueKind valueKind)
        {
            // Open the base key for writing, or try to create it
            RegistryKey key = Registry.CurrentUser.OpenSubKey(SettingsKeyNames.BaseKey, true)
                                ?? Registry.CurrentUser.CreateSubKey(SettingsKeyNames.BaseKey);
            if (key != null)
            {
                key.SetValue(name, value, valueKind);
                key.Close();
            }
        }

        /// <summary>
        /// Gets or sets the maximum number of files to upload at any one time
        /// </summary>
        public static int MaxUploads
        {
            get
            {
                return GetValueInRange(Read(SettingsKeyNames.MaxUploads, DefaultMaxUploads, true), MaxUploadsRange);
            }
            set
            {
                WriteSetting(SettingsKeyNames.MaxUploads, value, RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// Gets or sets the maximum number of times an upload should be retried
        /// </summary>
        public static int RetryAttempts
        {
            get
            {
                return GetValueInRange(Read(SettingsKeyNames.RetryAttempts, DefaultRetryAttempts, true), RetryAttemptsRange);
            }
            set
            {
                WriteSetting(SettingsKeyNames.RetryAttempts, value, RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// Gets or sets the seconds to wait when retrying an upload
        /// </summary>
        public static TimeSpan RetryInterval
        {
            get
            {
                int value = Read(SettingsKeyNames.RetryInterval, Convert.ToInt32(DefaultRetryInterval.TotalSeconds), true);
                return TimeSpan.FromSeconds(Convert.ToDouble(GetValueInRange(value, RetryIntervalRange)));
            }
            set
            {
                // TotalSeconds is a double; a fractional number of seconds cannot be stored as a
                // whole number DWORD.
                WriteSetting(SettingsKeyNames.RetryInterval, value.TotalSeconds, RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// Returns an enumeration containing all the possible retry intervals
        /// </summary>
        public static IEnumerable<TimeSpan> Intervals
        {
            get
            {
                // RetryAttempts is read again on every loop pass, so the registry is queried each
                // time.
                for (int i = 0; i < RetryAttempts; i++)
                {
                    yield return RetryInterval;
                }
            }
        }

        public static bool ShowWelcomeScreen
        {
            get
            {
                // The default is passed as 1 so a missing value means the welcome screen is shown;
                // any non-zero number counts as true.
                return Convert.ToBoolean(Read(SettingsKeyNames.ShowWelcome, Convert.ToInt32(true), true));
            }
            set
            {
                // The bool is passed as a DWORD value, which needs a numeric form in the registry.
                WriteSetting(SettingsKeyNames.ShowWelcome, value, RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// Returns an enumerable containing all the allowed ids, the ids
        /// are split using the semicolon character(;)
        /// </summary>
        public static string[] AllowedIds
        {
            get
            {
                // The setting value may have an ending semicolon which must be stripped
                string idList = Read(SettingsKeyNames.AllowedIds, String.Empty, false);
                
                // Empty entries are dropped, so a trailing or doubled semicolon adds no empty
                // pattern that would match any id.
                return idList.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        /// <summary>
        /// Gets or sets a boolean, which determines whether to 
        /// use the .NET default tray UI
        /// </summary>
        public static bool UseStandardTrayUI
        {
            get
            {
                // Only the local machine key is read here, so a user cannot change this through
                // the user registry.
                return Convert.ToBoolean(Read(SettingsKeyNames.UseStandardTrayUI, Convert.ToInt32(false), false));
            }
            set
            {
                WriteSetting(SettingsKeyNames.UseStandardTrayUI, value, RegistryValueKind.DWord);
            }
        }

        public static bool DisableAutoSignIn
        {
            get
            {
                return Convert.ToBoolean(Read(SettingsKeyNames.SupportAutoSignIn, Convert.ToInt32(false), true));
            }
            set
            {
                WriteSetting(SettingsKeyNames.SupportAutoSignIn, value, RegistryValueKind.DWord);
            }
        }


        
        /// <summary>
        /// Gets a value indicating whether true if all registry access will be read-only
        /// </summary>
        public static bool ReadOnly
        {
            get { return _readOnly; }
        }

        /// <summary>
        /// Returns the retry interval for the given retry count, returns null if
        /// a retry no longer needs to be attemmpted
        /// </summary>
        /// <param name="retryCount">The rety count</param>
        /// <returns>The retry interval or null</returns>
        public static TimeSpan? GetRetryInterval(int retryCount)
        {
            // The count is allowed to equal RetryAttempts, so with 3 attempts the counts 0 to 3
            // give an interval and 4 gives null.
            if (retryCount < 0 || RetryAttempts < retryCount)
                return null;

            return RetryInterval;
        }

        /// <summary>
        /// Returns true if the client's (desktop switch only) support 
        /// for outlook is disabled
        /// </summary>
        public static bool DisableClientOutlook
        {
            get
            {
                // Only exactly 1 disables Outlook support; any other number keeps it on.
                return Read(SettingsKeyNames.OutlookClientDisabled, 0, true) == 1;
            }
        }


        private static bool _readOnly;

        /// <summary>
        /// Determines whether the specified ID/email can use SDX via a RegEx 
        /// value stored in our permissions/AllowedLogins setting
        /// </summary>
        /// <param name="id">The id/email to test</param>
        /// <returns>True if it's allow to use the client/software, else false</returns>
        public static bool IsValidSwitchId(string id)
        {
            // By default this setting is empty, therefore there's no restrictions on 
            // who can use this piece of software
            string[] permissions = SdxUserSettings.AllowedIds;
            // An empty list means no restriction, so every id is allowed.
            if (permissions.Length <= 0)
                return true;

            // Otherwise go through each permission converting * to .*
            // The string is then wrapped in ^ and $ so the match must cover
            // the whole input string
            foreach (string permission in SdxUserSettings.AllowedIds)
            {
                // Each pattern is anchored at both ends, so "abc" does not match "abcdef"; the
                // rest of the text is matched literally apart from the * wildcard.
                string regEx = String.Format("^{0}$", Regex.Escape(permission).Replace(@"\*", ".*"));
                if (Regex.IsMatch(id, regEx, RegexOptions.IgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
