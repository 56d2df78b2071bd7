/*
 * Builds the email-send settings group from four named settings, passing each result into
 * EmailSendSettings in constructor order.
 */
using Autofac;
using Obrabex.Libraries.Configuration.Internals;
using Obrabex.Libraries.Configuration.PolicySettings;
using Obrabex.Libraries.Registrar.CurrentUser;
using Obrabex.Libraries.Registrar.Machine;

namespace Obrabex.Libraries.Configuration.Internals.Providers
{
    internal sealed class EmailSendSettingsProvider : IConfigurationGroupProvider<EmailSendSettings>
    {
        public EmailSendSettings Get(IConfigurationSettingFactory settingFactory)
        {
            // AnonymousSend defaults to 1 and is the only setting in this group that the current
            // user registry may also supply.
            var anonymousSend = settingFactory.GetInt("AnonymousSend", 1, o => o.UseCurrentUserRegistry().UseLocalMachineRegistry());
            // The stored setting name is OutlookAddinIdCheck, which is also the name the group
            // interface exposes, though the local variable differs.
            var outlookAddinChecks = settingFactory.GetInt("OutlookAddinIdCheck", 0, o => o.UseLocalMachineRegistry());
            var outlookMatchSenderAddress = settingFactory.GetInt("OutlookMatchSenderAddress", 0, o => o.UseLocalMachineRegistry());
            // The header name default is the literal X-$Switch, and only the local machine
            // registry is enabled for it.
            var xSwitchHeader = settingFactory.GetString("XSwitch", "X-$Switch", o => o.UseLocalMachineRegistry());

            return new EmailSendSettings(anonymousSend, outlookAddinChecks, outlookMatchSenderAddress, xSwitchHeader);
        }
    }
}
