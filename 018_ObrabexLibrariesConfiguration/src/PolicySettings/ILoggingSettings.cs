/*
 * Read-only view of the logging group: a level defaulting to 4 and a tag string.
 */
namespace Obrabex.Libraries.Configuration.PolicySettings
{
    public interface ILoggingSettings
    {
        ConfigurationSetting<int> LoggingLevel { get; }
        ConfigurationSetting<string> LoggingTags { get; }
    }
}
