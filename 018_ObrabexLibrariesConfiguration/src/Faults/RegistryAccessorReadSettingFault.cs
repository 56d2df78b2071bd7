/*
 * Fault raised when reading a named setting from the registry fails; it uses code 0xE0300004,
 * keeps the setting name and wraps the underlying fault.
 */
using Obrabex.Libraries.Core;
using Obrabex.Libraries.Core.Functional;

namespace Obrabex.Libraries.Configuration.Faults
{
    public sealed class RegistryAccessorReadSettingFault : Fault
    {
        public RegistryAccessorReadSettingFault(FaultSource source, string settingName, Fault innerFault)
            : base(0xE0300004u, $"A problem occurred while reading setting '{settingName}' from registry.  Please see the inner fault for more details.", source, innerFault)
        {
            SettingName = settingName;
        }

        public string SettingName { get; }
    }
}
