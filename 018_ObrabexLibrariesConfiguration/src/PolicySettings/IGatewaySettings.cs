/*
 * Read-only view of the gateway group, whose three settings are enabled only for the local machine
 * registry.
 */
namespace Obrabex.Libraries.Configuration.PolicySettings
{
    public interface IGatewaySettings
    {
        ConfigurationSetting<int> ForceGatewayMode { get; }
        ConfigurationSetting<string> GatewayAddress { get; }
        ConfigurationSetting<uint> MinimumSizeKB { get; }
    }
}
