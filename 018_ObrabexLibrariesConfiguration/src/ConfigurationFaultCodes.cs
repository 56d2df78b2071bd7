/*
 * Defines this library's fault codes as unsigned constants, each formed by OR-ing a small index
 * into the LibId base named by the FaultCodesIndex attribute.
 */
using Obrabex.Libraries.Core.Attributes;

namespace Obrabex.Libraries.Configuration
{
    [FaultCodesIndex("LibId")]
    public sealed class ConfigurationFaultCodes
    {
        public const uint LibId = 0xE0300000;

        /// <summary>
        /// LibId | 0x1 gives 0xE0300001; each code takes its own low index, so a new code needs an
        /// unused one to stay distinct.
        /// </summary>
        public const uint PolicyStoreReadSettingFault = LibId | 0x1;

        public const uint RegistryCurrentUserSettingNotSupportedFault = LibId | 0x2;

        public const uint RegistryLocalMachineSettingNotSupportedFault = LibId | 0x3;

        public const uint RegistryAccessorReadSettingFault = LibId | 0x4;
    }
}
