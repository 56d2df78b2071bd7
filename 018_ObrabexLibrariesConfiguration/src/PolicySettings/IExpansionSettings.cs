/*
 * Read-only view of the expansion group; its provider's defaults are 0, 500 and an empty string.
 */
namespace Obrabex.Libraries.Configuration.PolicySettings
{
    public interface IExpansionSettings
    {
        ConfigurationSetting<int> ExpansionTimeoutSecs { get; }
        ConfigurationSetting<uint> NoExpandCount { get; }
        ConfigurationSetting<string> NoExpandList { get; }
    }
}
