/*
 * Fault reporting that a named setting cannot be read from the local machine registry store; it
 * uses code 0xE0300003 and carries no inner fault.
 */
using Obrabex.Libraries.Core;
using Obrabex.Libraries.Core.Functional;

namespace Obrabex.Libraries.Configuration.Faults
{
    public sealed class RegistryLocalMachineSettingNotSupportedFault : Fault
    {
        public RegistryLocalMachineSettingNotSupportedFault(FaultSource source, string settingName)
            : base(0xE0300003u, $"Setting '{settingName}' is not supported in the local machine registry store.", source)
        {
            SettingName = settingName;
        }
        public string SettingName { get; }
    }
}
