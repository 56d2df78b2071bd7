/*
 * Holds one bool setting read through IProtectSettings; only this assembly can construct it.
 */
namespace Obrabex.Libraries.Configuration.PolicySettings
{
    public sealed class ProtectSettings : IConfigurationGroup, IProtectSettings
    {

        internal ProtectSettings(ConfigurationSetting<bool> protectIsEnabled)
        {
            ProtectIsEnabled = protectIsEnabled;
        }

        #region Properties

        public ConfigurationSetting<bool> ProtectIsEnabled { get; }

        #endregion
    }
}
