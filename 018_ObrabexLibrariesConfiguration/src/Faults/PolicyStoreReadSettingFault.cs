/*
 * Fault raised when reading a named setting from policy fails; it uses code 0xE0300001, keeps the
 * setting name for callers and wraps the underlying fault.
 */
using Obrabex.Libraries.Core;
using Obrabex.Libraries.Core.Functional;

namespace Obrabex.Libraries.Configuration.Faults
{
    public sealed class PolicyStoreReadSettingFault : Fault
    {
        public PolicyStoreReadSettingFault(FaultSource source, string settingName, Fault innerFault)
            : base(0xE0300001u, $"A problem occurred while reading setting '{settingName}' from policy.  Please see the inner fault for more details.", source, innerFault)
        {
            SettingName = settingName;
        }

        public string SettingName { get; }
    }
}
