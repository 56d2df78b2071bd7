/*
 * Builds the logging settings group from a tag string and a level.
 */
using Autofac;
using Obrabex.Libraries.Configuration.Internals;
using Obrabex.Libraries.Configuration.PolicySettings;
using Obrabex.Libraries.Registrar.CurrentUser;
using Obrabex.Libraries.Registrar.Machine;

namespace Obrabex.Libraries.Configuration.Internals.Providers
{
    internal sealed class LoggingSettingsProvider : IConfigurationGroupProvider<LoggingSettings>
    {
        public LoggingSettings Get(IConfigurationSettingFactory settingFactory)
        {
            // No descriptor delegate is passed, so this call enables neither registry store for
            // the tags.
            var tags = settingFactory.GetString("Logging.Tags", string.Empty);
            // The level defaults to 4 and may come from either registry store.
            var level = settingFactory.GetInt("LoggingLevel", 4, o => o.UseCurrentUserRegistry().UseLocalMachineRegistry());

            return new LoggingSettings(tags, level);
        }
    }
}
