using Obrabex.Libraries.Configuration.PolicySettings;

namespace Obrabex.Libraries.Configuration.Internals.Providers
{
    /// <summary>
    /// Builds the DLP settings group; the flag comes from policy only.
    /// </summary>
    internal sealed class DlpSettingsProvider : IConfigurationGroupProvider<DlpSettings>
    {
        public DlpSettings Get(IConfigurationSettingFactory settingFactory)
        {
            var disableDlpAfterThirdParty = settingFactory.GetBool("DisableDLPAfterThirdParty", false);

            return new DlpSettings(disableDlpAfterThirdParty);
        }
    }
}
