/*
 * Groups an int timeout in seconds, a uint count and a string list behind get-only properties read
 * through IExpansionSettings. Only this assembly can construct it, and the logging decorator
 * traces all three values.
 */
namespace Obrabex.Libraries.Configuration.PolicySettings
{
    public sealed class ExpansionSettings : IConfigurationGroup, IExpansionSettings
    {
        internal ExpansionSettings(
            ConfigurationSetting<int> expansionTimeoutSecs,
            ConfigurationSetting<uint> noExpandCount,
            ConfigurationSetting<string> noExpandList)
        {
            ExpansionTimeoutSecs = expansionTimeoutSecs;
            NoExpandCount = noExpandCount;
            NoExpandList = noExpandList;
        }

        #region Properties

        public ConfigurationSetting<int> ExpansionTimeoutSecs { get; }

        public ConfigurationSetting<uint> NoExpandCount { get; }

        public ConfigurationSetting<string> NoExpandList { get; }

        #endregion
    }
}
