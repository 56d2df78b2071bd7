/*
 * Turns raw numeric policy values from the email send settings into the typed value and on/off
 * flags that the add-in checks.
 */
using Obrabex.Libraries.Configuration.PolicySettings;

namespace Obrabex.Sdx.Office.Outlook.Internal
{
    internal static class EmailSendSettingsExtension
    {
        public static AnonymousSend GetAnonymousSendSetting(this IEmailSendSettings emailSendSettings)
        {
            // A value outside the AnonymousSend enum, such as an unknown number coming from
            // policy, falls back to SendPlainOnCancel.
            if (System.Enum.IsDefined(typeof(AnonymousSend), emailSendSettings.AnonymousSend.Value))
                return (AnonymousSend) emailSendSettings.AnonymousSend.Value;

            return AnonymousSend.SendPlainOnCancel;
        }

        public static bool SwitchIdCheckEnabled(this IEmailSendSettings emailSendSettings)
        {
            // Only exactly 1 enables the check. A value of 0, 2 or anything else reads as off, and
            // the same rule holds for the sender address flag below.
            return emailSendSettings.OutlookAddinIdCheck.Value == 1;
        }
        
        public static bool SwitchWarnSenderAddressEnabled(this IEmailSendSettings emailSendSettings)
        {
            return emailSendSettings.OutlookMatchSenderAddress.Value == 1;
        }
    }
}
