/*
 * Holds one bool setting read through IOutlookSettings; the internal constructor keeps creation
 * inside this assembly.
 */
namespace Obrabex.Libraries.Configuration.PolicySettings
{
    public sealed class OutlookSettings : IConfigurationGroup, IOutlookSettings
    {

        internal OutlookSettings(
            ConfigurationSetting<bool> useNewOutlookWarningEnabled)
        {
            UseNewOutlookWarningEnabled = useNewOutlookWarningEnabled;
        }

        #region Properties

        public ConfigurationSetting<bool> UseNewOutlookWarningEnabled { get; }

        #endregion
    }
}
