/*
 * Reads add-in settings from the Switch key under the Obrabex software key in the registry. The
 * search covers the machine hive and then, for settings that allow it, the current user hive, each
 * in its 64-bit view and then its 32-bit view. Integer settings come back as -1 when absent, and
 * each property clamps or compares that value to decide what "not set" means. String settings fall
 * back to a default given by the caller. Every access reads the registry again, except
 * LargeFileDragDrop, which keeps its first result.
 */
extern alias SdxCommon;
using Key = SdxCommon::Obrabex.Sdx.Common.Key;
using RegistryWow64Option = SdxCommon::Obrabex.Sdx.Common.RegistryWow64Option;
using SdxRegistryKey = SdxCommon::Obrabex.Sdx.Common.SdxRegistryKey;
using Microsoft.Win32;
using System;

namespace Obrabex.Sdx.Office.Outlook.Internal
{
    internal static class Registry
    {
        public static string XSwitchHeader
        {
            get
            {
                const string xswitch = "X-$Switch";
                // Passing the built-in header as the default lets a missing value come back as
                // that header, and the check below swaps the built-in header in for an empty
                // result.
                var value = GetStringSetting(XSwitchSetting, false, xswitch);
                if (value.IsNullOrEmpty())
                {
                    value = xswitch;
                }

                return value;
            }
        }

        public static bool DisableSwitchDraftClassification
        {
            // Only the machine hive is consulted, so a per-user value has no effect; any value
            // other than 1, including not set (-1), gives false.
            get { return GetIntSetting(DisableDraftClassificationSetting) == 1; }
        }

        private static bool? _largeFileDragDrop;

        public static bool LargeFileDragDrop
        {
            get
            {
                // The first read is kept in the static field, so a later registry change is not
                // seen while that field holds a value.
                if (!_largeFileDragDrop.HasValue)
                {
                    // Not set (-1) counts as true, so only an explicit 0 turns the feature off.
                    _largeFileDragDrop = GetIntSetting(LargeFileDragDropSetting, true) != 0;
                }
                return _largeFileDragDrop.Value;
            }
        }

        /// <summary>0 when not set; 1 forces every message through the gateway.</summary>
        public static int ForceGatewayMode => Math.Max(GetIntSetting(nameof(ForceGatewayMode), true), 0);

        public static string GatewayAddress => GetStringSetting(nameof(GatewayAddress), true);

        /// <summary>0 when not set.</summary>
        public static long MinimumSizeKB => Math.Max(GetIntSetting(nameof(MinimumSizeKB), true), 0);

        /// <summary>
        /// Not set (-1) is clamped to 0 before the cast, so the enum's zero value is the default;
        /// LargeFileTransferMode below works the same way.
        /// </summary>
        public static AnonymousSend AnonymousSend => (AnonymousSend)Math.Max(GetIntSetting(nameof(AnonymousSend), true), 0);

        /// <summary>
        /// Exactly 1 enables the check; not set or any other number leaves it off, and
        /// SwitchWarnSenderAddress follows the same rule.
        /// </summary>
        public static bool SwitchIdCheck => GetIntSetting(nameof(SwitchIdCheck), true) == 1;

        public static bool SwitchWarnSenderAddress => GetIntSetting(nameof(SwitchWarnSenderAddress), true) == 1;

        public static LargeFileTransferMode LargeFileTransferMode => (LargeFileTransferMode)Math.Max(GetIntSetting(nameof(LargeFileTransferMode), true), 0);

        private const string ObrabexKey = @"Software\Obrabex\";
        private const string SwitchKey = @"Software\Obrabex\Switch";
        private const string XSwitchSetting = "XSwitch";
        private const string DisableDraftClassificationSetting = "DisableDraftClassificationSetting";
        private const string LargeFileDragDropSetting = "LargeFileDragDrop";

        /// <summary>
        /// Returns the first value that parses as Int32, looking in the machine 64-bit view, then
        /// the machine 32-bit view and, when checkHkcu is set, the user 64-bit view and then the
        /// user 32-bit view, so a machine value overrides a user one. Each value goes through
        /// ToString first, so a DWORD 5 and a string "5" both give 5, while "abc" is skipped and
        /// the search moves on. -1 means nothing usable was found, and callers can't tell it from a
        /// stored -1.
        /// </summary>
        private static int GetIntSetting(string name, bool checkHkcu = false)
        {
            using (var key = OpenSwitchKey(Key.HKEY_LOCAL_MACHINE, RegistryWow64Option.KEY_WOW64_64KEY))
            {
                var value = key?.GetValue(name);
                if (value != null && Int32.TryParse(value.ToString(), out var intVal))
                {
                    return intVal;
                }
            }

            using (var key = OpenSwitchKey(Key.HKEY_LOCAL_MACHINE, RegistryWow64Option.KEY_WOW64_32KEY))
            {
                var value = key?.GetValue(name);
                if (value != null && Int32.TryParse(value.ToString(), out var intVal))
                {
                    return intVal;
                }
            }

            if (checkHkcu)
            {
                using (var key = OpenSwitchKey(Key.HKEY_CURRENT_USER, RegistryWow64Option.KEY_WOW64_64KEY))
                {
                    var value = key?.GetValue(name);
                    if (value != null && Int32.TryParse(value.ToString(), out var intVal))
                    {
                        return intVal;
                    }
                }

                using (var key = OpenSwitchKey(Key.HKEY_CURRENT_USER, RegistryWow64Option.KEY_WOW64_32KEY))
                {
                    var value = key?.GetValue(name);
                    if (value != null && Int32.TryParse(value.ToString(), out var intVal))
                    {
                        return intVal;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Searches the same hives and views in the same order as GetIntSetting and returns the
        /// first value found as a string, or def when none is found. In the first view a value
        /// equal to def is passed over, so the search goes on into the 32-bit machine view.
        /// </summary>
        public static string GetStringSetting(string name, bool checkHkcu, string def = null)
        {
            using (var key = OpenSwitchKey(Key.HKEY_LOCAL_MACHINE, RegistryWow64Option.KEY_WOW64_64KEY))
            {
                var value = key?.GetValue(name, def);
                if (value != null && !value.Equals(def)) return value.ToString();
            }

            using (var key = OpenSwitchKey(Key.HKEY_LOCAL_MACHINE, RegistryWow64Option.KEY_WOW64_32KEY))
            {
                var value = key?.GetValue(name, def);
                if (value != null) return value.ToString();
            }

            if (checkHkcu)
            {
                using (var key = OpenSwitchKey(Key.HKEY_CURRENT_USER, RegistryWow64Option.KEY_WOW64_64KEY))
                {
                    var value = key?.GetValue(name, def);
                    if (value != null) return value.ToString();
                }

                using (var key = OpenSwitchKey(Key.HKEY_CURRENT_USER, RegistryWow64Option.KEY_WOW64_32KEY))
                {
                    var value = key?.GetValue(name, def);
                    if (value != null) return value.ToString();
                }
            }
            return def;
        }

        private static SdxRegistryKey OpenSwitchKey(Key hive, RegistryWow64Option view)
        {
            // Callers dispose the returned key and reach it through ?., so a null key counts as
            // not set.
            return SdxRegistryKey.OpenBaseKey(hive, view).OpenSubKey(SwitchKey);
        }
    }
}
