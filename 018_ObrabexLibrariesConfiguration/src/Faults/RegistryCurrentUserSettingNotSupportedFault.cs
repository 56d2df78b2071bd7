/*
 * Fault reporting that a named setting cannot be read from the current user registry store; it
 * uses code 0xE0300002 and carries no inner fault.
 */
using Obrabex.Libraries.Core;
using Obrabex.Libraries.Core.Functional;

namespace Obrabex.Libraries.Configuration.Faults
{
    public sealed class RegistryCurrentUserSettingNotSupportedFault : Fault
    {
        public RegistryCurrentUserSettingNotSupportedFault(FaultSource source, string settingName)
            : base(0xE0300002u, $"Setting '{settingName}' is not supported in the current user registry store.", source)
        {
            SettingName = settingName;
        }

        public string SettingName { get; }
    }
}
