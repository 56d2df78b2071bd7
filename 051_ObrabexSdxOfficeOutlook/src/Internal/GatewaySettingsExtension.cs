/*
 * Derives gateway flags from policy. The gateway counts as enabled when an address is set or
 * ForceGatewayMode is nonzero.
 */
using Obrabex.Libraries.Configuration.PolicySettings;

namespace Obrabex.Sdx.Office.Outlook.Internal
{
    internal static class GatewaySettingsExtension
    {
        public static bool SupportsLargeFileTransfer(this IGatewaySettings gatewaySettings)
        {
            // ForceGatewayMode 1 already makes the gateway enabled, so this is false exactly when
            // that mode is 1. A mode of 2 gives true.
            if (IsGatewayEnabled(gatewaySettings) && gatewaySettings.ForceGatewayMode.Value == 1)
                return false;

            return true;
        }

        public static bool IsGatewayEnabled(this IGatewaySettings gatewaySettings)
        {
            return !string.IsNullOrEmpty((string)gatewaySettings.GatewayAddress) || gatewaySettings.ForceGatewayMode.Value != 0;
        }
    }
}
