/*
 * Read-only view of the email-send group; XSwitchHeader is read from the XSwitch setting, and the
 * three integers default to 1, 0 and 0.
 */
namespace Obrabex.Libraries.Configuration.PolicySettings
{
    public interface IEmailSendSettings
    {
        ConfigurationSetting<int> AnonymousSend { get; }
        ConfigurationSetting<int> OutlookAddinIdCheck { get; }
        ConfigurationSetting<int> OutlookMatchSenderAddress { get; }
        ConfigurationSetting<string> XSwitchHeader { get; }
    }
}
