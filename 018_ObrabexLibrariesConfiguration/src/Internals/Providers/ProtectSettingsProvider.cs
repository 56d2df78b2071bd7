/*
 * Builds the protect settings group from the single Features.Protect flag.
 */
using Autofac;
using Obrabex.Libraries.Configuration.Internals;
using Obrabex.Libraries.Configuration.PolicySettings;
using Obrabex.Libraries.Registrar.CurrentUser;
using Obrabex.Libraries.Registrar.Machine;

namespace Obrabex.Libraries.Configuration.Internals.Providers
{
    internal sealed class ProtectSettingsProvider : IConfigurationGroupProvider<ProtectSettings>
    {
        public ProtectSettings Get(IConfigurationSettingFactory settingFactory)
        {
            // The flag defaults to true when no store yields a value; only the local machine
            // registry is enabled through the descriptor.
            var protectIsEnabled = settingFactory.GetBool("Features.Protect", true, o => o.UseLocalMachineRegistry());

            return new ProtectSettings(protectIsEnabled);
        }
    }
}
