/*
 * Read-only view of the ribbon group's two button flags, defaulting to false and true
 * respectively.
 */
namespace Obrabex.Libraries.Configuration.PolicySettings
{
    public interface IRibbonSettings
    {
        ConfigurationSetting<bool> OutlookRestrictionsButton { get; }
        ConfigurationSetting<bool> OutlookSentPackagesButton { get; }
    }
}
