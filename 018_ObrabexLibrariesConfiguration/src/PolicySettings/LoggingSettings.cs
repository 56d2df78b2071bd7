/*
 * Groups a string tags setting and an int level setting, read through ILoggingSettings. Only this
 * assembly can construct it, and the logging decorator traces both values.
 */
namespace Obrabex.Libraries.Configuration.PolicySettings
{
    public sealed class LoggingSettings : IConfigurationGroup, ILoggingSettings
    {

        internal LoggingSettings(
            ConfigurationSetting<string> loggingTags,
            ConfigurationSetting<int> loggingLevel)
        {
            LoggingTags = loggingTags;
            LoggingLevel = loggingLevel;
        }

        #region Properties

        public ConfigurationSetting<string> LoggingTags { get; }

        public ConfigurationSetting<int> LoggingLevel { get; }

        #endregion
    }
}
