/*
 * Groups an int mode, a string address and a uint minimum size in KB, read through
 * IGatewaySettings. The internal constructor limits creation to this assembly, and the logging
 * decorator traces every value.
 */
namespace Obrabex.Libraries.Configuration.PolicySettings
{
    public sealed class GatewaySettings : IConfigurationGroup, IGatewaySettings
    {

        internal GatewaySettings(
            ConfigurationSetting<int> forceGatewayMode,
            ConfigurationSetting<string> gatewayAddress,
            ConfigurationSetting<uint> minimumSizeKB)
        {
            ForceGatewayMode = forceGatewayMode;
            GatewayAddress = gatewayAddress;
            MinimumSizeKB = minimumSizeKB;
        }

        #region Properties

        public ConfigurationSetting<int> ForceGatewayMode { get; }

        public ConfigurationSetting<string> GatewayAddress { get; }

        public ConfigurationSetting<uint> MinimumSizeKB { get; }

        #endregion
    }
}
