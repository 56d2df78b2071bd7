/*
 * Groups three int settings and one string setting for sending mail, read through
 * IEmailSendSettings. Only this assembly can construct it. The three int parameters share a type,
 * so passing them in the wrong order still compiles and puts values under the wrong properties.
 */
namespace Obrabex.Libraries.Configuration.PolicySettings
{
    public sealed class EmailSendSettings : IConfigurationGroup, IEmailSendSettings
    {

        internal EmailSendSettings(
            ConfigurationSetting<int> anonymousSend,
            ConfigurationSetting<int> outlookAddinIdCheck,
            ConfigurationSetting<int> outlookMatchSenderAddress,
            ConfigurationSetting<string> xSwitchHeader)
        {
            AnonymousSend = anonymousSend;
            OutlookAddinIdCheck = outlookAddinIdCheck;
            OutlookMatchSenderAddress = outlookMatchSenderAddress;
            XSwitchHeader = xSwitchHeader;
        }

        #region Properties

        public ConfigurationSetting<int> AnonymousSend { get; }

        public ConfigurationSetting<int> OutlookAddinIdCheck { get; }

        public ConfigurationSetting<int> OutlookMatchSenderAddress { get; }

        public ConfigurationSetting<string> XSwitchHeader { get; }

        #endregion
    }
}
