/*
 * Builds the prevent settings group from two flags and one integer.
 */
using Autofac;
using Obrabex.Libraries.Configuration.Internals;
using Obrabex.Libraries.Configuration.PolicySettings;
using Obrabex.Libraries.Registrar.CurrentUser;
using Obrabex.Libraries.Registrar.Machine;

namespace Obrabex.Libraries.Configuration.Internals.Providers
{
    internal sealed class PreventSettingsProvider : IConfigurationGroupProvider<PreventSettings>
    {
        public PreventSettings Get(IConfigurationSettingFactory settingFactory)
        {
            // The button flag defaults to true and may come from either registry store.
            var rbpButton = settingFactory.GetBool("OutlookRbpButton", true, o => o.UseCurrentUserRegistry().UseLocalMachineRegistry());
            // EnforcePrevent defaults to false, and only the local machine registry is enabled for
            // it.
            var enforcePrevent = settingFactory.GetBool("Features.EnforcePrevent", false, o => o.UseLocalMachineRegistry());
            // No delegate is passed for OpinionBodyLength, which defaults to 0.
            var opinionBodyLength = settingFactory.GetInt("OpinionBodyLength", 0);

            // The constructor takes the button flag first, while IPreventSettings lists
            // EnforcePrevent first, so match the constructor's order here.
            return new PreventSettings(rbpButton, enforcePrevent, opinionBodyLength);
        }
    }
}
