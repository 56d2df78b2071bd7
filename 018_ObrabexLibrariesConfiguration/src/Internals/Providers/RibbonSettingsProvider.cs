/*
 * Builds the ribbon settings group from two button flags, each allowed from both the current user
 * and the local machine registry.
 */
using Autofac;
using Obrabex.Libraries.Configuration.Internals;
using Obrabex.Libraries.Configuration.PolicySettings;
using Obrabex.Libraries.Registrar.CurrentUser;
using Obrabex.Libraries.Registrar.Machine;

namespace Obrabex.Libraries.Configuration.Internals.Providers
{
    internal sealed class RibbonSettingsProvider : IConfigurationGroupProvider<RibbonSettings>
    {
        public RibbonSettings Get(IConfigurationSettingFactory settingFactory)
        {
            // The restrictions button defaults to false and the sent packages button to true when
            // no store yields a value.
            var outlookRestrictionsButton = settingFactory.GetBool("OutlookRestrictionsButton", false, o => o.UseCurrentUserRegistry().UseLocalMachineRegistry());
            var outlookSentPackagesButton = settingFactory.GetBool("OutlookSentPackagesButton", true, o => o.UseCurrentUserRegistry().UseLocalMachineRegistry());

            // Argument order must match the RibbonSettings constructor: restrictions first, then
            // sent packages.
            return new RibbonSettings(outlookRestrictionsButton, outlookSentPackagesButton);
        }
    }
}
