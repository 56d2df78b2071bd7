/*
 * Builds the expansion settings group from a timeout, a count and a list setting.
 */
using Autofac;
using Obrabex.Libraries.Configuration.Internals;
using Obrabex.Libraries.Configuration.PolicySettings;
using Obrabex.Libraries.Registrar.CurrentUser;
using Obrabex.Libraries.Registrar.Machine;

namespace Obrabex.Libraries.Configuration.Internals.Providers
{
    internal sealed class ExpansionSettingsProvider : IConfigurationGroupProvider<ExpansionSettings>
    {
        public ExpansionSettings Get(IConfigurationSettingFactory settingFactory)
        {
            // The timeout defaults to 0, and only the local machine registry is enabled for it.
            var expansionTimeoutSecs = settingFactory.GetInt("ExpansionTimeoutSecs", 0, o => o.UseLocalMachineRegistry());
            // NoExpandCount is unsigned with a default of 500; it and NoExpandList may come from
            // either registry store.
            var noExpandCount = settingFactory.GetUint("NoExpandCount", 500, o => o.UseCurrentUserRegistry().UseLocalMachineRegistry());
            // The list defaults to an empty string.
            var noExpandList = settingFactory.GetString("NoExpandList", string.Empty, o => o.UseCurrentUserRegistry().UseLocalMachineRegistry());

            return new ExpansionSettings(expansionTimeoutSecs, noExpandCount, noExpandList);
        }
    }
}
