/*
 * Builds the gateway settings group from three settings, each enabled only for the local machine
 * registry.
 */
using Autofac;
using Obrabex.Libraries.Configuration.Internals;
using Obrabex.Libraries.Configuration.PolicySettings;
using Obrabex.Libraries.Registrar.CurrentUser;
using Obrabex.Libraries.Registrar.Machine;

namespace Obrabex.Libraries.Configuration.Internals.Providers
{
    internal sealed class GatewaySettingsProvider : IConfigurationGroupProvider<GatewaySettings>
    {
        public GatewaySettings Get(IConfigurationSettingFactory settingFactory)
        {

            var forceGatewayMode = settingFactory.GetInt("ForceGatewayMode", 0, o => o.UseLocalMachineRegistry());
            // The address defaults to an empty string when no store yields a value.
            var gatewayAddress = settingFactory.GetString("GatewayAddress", string.Empty, o => o.UseLocalMachineRegistry());
            // MinimumSizeKB defaults to uint.MaxValue, 4294967295, the largest value an unsigned
            // setting can hold, when no store yields a value.
            var minimumSizeKB = settingFactory.GetUint("MinimumSizeKB", uint.MaxValue, o => o.UseLocalMachineRegistry());

            return new GatewaySettings(forceGatewayMode, gatewayAddress, minimumSizeKB);
        }
    }
}
