/*
 * Holds one bool setting read through IDlpSettings; its property is on the logging decorator's
 * do-not-log list, so that decorator writes no trace for this group.
 */
namespace Obrabex.Libraries.Configuration.PolicySettings
{
    public sealed class DlpSettings : IConfigurationGroup, IDlpSettings
    {

        internal DlpSettings(ConfigurationSetting<bool> disableDlpAfterThirdParty)
        {
            DisableDlpAfterThirdParty = disableDlpAfterThirdParty;
        }

        #region Properties

        public ConfigurationSetting<bool> DisableDlpAfterThirdParty { get; }

        #endregion
    }
}
