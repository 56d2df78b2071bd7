/*
 * Builds the Outlook settings group from one flag that defaults to true.
 */
using Autofac;
using Obrabex.Libraries.Configuration.Internals;
using Obrabex.Libraries.Configuration.PolicySettings;
using Obrabex.Libraries.Registrar.CurrentUser;
using Obrabex.Libraries.Registrar.Machine;

namespace Obrabex.Libraries.Configuration.Internals.Providers
{
    internal sealed class OutlookSettingsProvider : IConfigurationGroupProvider<OutlookSettings>
    {
        public OutlookSettings Get(IConfigurationSettingFactory settingFactory)
        {
            // No descriptor delegate is passed, unlike most providers, so neither registry store
            // is enabled for this setting through the call.
            var useNewOutlookWarningEnabled = settingFactory.GetBool("UseNewOutlookWarningEnabled", true);

            return new OutlookSettings(useNewOutlookWarningEnabled);
        }
    }
}
