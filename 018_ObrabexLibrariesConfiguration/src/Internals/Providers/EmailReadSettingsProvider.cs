/*
 * Builds the email-read settings group from three named settings, each with its own default and
 * allowed registry stores.
 */
using Autofac;
using Obrabex.Libraries.Configuration.Internals;
using Obrabex.Libraries.Configuration.PolicySettings;
using Obrabex.Libraries.Registrar.CurrentUser;
using Obrabex.Libraries.Registrar.Machine;

namespace Obrabex.Libraries.Configuration.Internals.Providers
{
    internal sealed class EmailReadSettingsProvider : IConfigurationGroupProvider<EmailReadSettings>
    {
        public EmailReadSettings Get(IConfigurationSettingFactory settingFactory)
        {
            // Both detection flags default to true and may come from the current user or the local
            // machine registry.
            var demTextDetection = settingFactory.GetBool("DemTextDetection", true, o => o.UseCurrentUserRegistry().UseLocalMachineRegistry());
            var lftLinkDetection = settingFactory.GetBool("LftLinkDetection", true, o => o.UseCurrentUserRegistry().UseLocalMachineRegistry());
            // KeepEncrypted defaults to 0, and only the local machine registry is enabled for it.
            var keepEncrypted = settingFactory.GetInt("KeepEncrypted", 0, o => o.UseLocalMachineRegistry());

            return new EmailReadSettings(demTextDetection, lftLinkDetection, keepEncrypted);
        }
    }
}
