/*
 * Read-only view of the prevent group: two flags defaulting to false and true, plus
 * OpinionBodyLength defaulting to 0.
 */
namespace Obrabex.Libraries.Configuration.PolicySettings
{
    public interface IPreventSettings
    {
        ConfigurationSetting<bool> EnforcePrevent { get; }
        ConfigurationSetting<bool> OutlookRbpButton { get; }
        ConfigurationSetting<int> OpinionBodyLength { get; }
    }
}
