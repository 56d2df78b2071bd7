/*
 * Groups two bool ribbon button settings, read through IRibbonSettings. Both parameters are bool,
 * so swapping them compiles silently. The logging decorator traces both values.
 */
namespace Obrabex.Libraries.Configuration.PolicySettings
{
    public sealed class RibbonSettings : IConfigurationGroup, IRibbonSettings
    {
        internal RibbonSettings(
            ConfigurationSetting<bool> outlookRestrictionsButton,
            ConfigurationSetting<bool> outlookSentPackagesButton)
        {
            OutlookRestrictionsButton = outlookRestrictionsButton;
            OutlookSentPackagesButton = outlookSentPackagesButton;
        }

        #region Properties

        public ConfigurationSetting<bool> OutlookRestrictionsButton { get; }

        public ConfigurationSetting<bool> OutlookSentPackagesButton { get; }

        #endregion
    }
}
