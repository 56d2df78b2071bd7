/*
 * Decides how a reply, forward or new message is set up and whether it may proceed.
 * ConfigureEmailState reads the stored reply or forward state and applies it to the wrapper, using
 * ShouldSetEncryptionLabel on the previous message as the label flag. CheckSensitivityReply blocks
 * replies to and forwards of sensitive decrypted messages. CheckSignedIntoSwitch lets the item go
 * on when the user is signed in. Otherwise it sets SwitchDisabledForItem, prompts for sign-in, or
 * cancels the item's opening, depending on the policy and the prompt's result.
 */
using Obrabex.Sdx.Office.Outlook.SecureMail.Headers;
using Obrabex.Sdx.Office.Outlook.Internal;
using Obrabex.Sdx.Office.Outlook.Mapi;
using Obrabex.Sdx.Office.Outlook.SecureMail;
using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;
using Obrabex.Sdx.Office.Outlook.OperationalModes.Outlook;
using Obrabex.ControlLibraries.Authentication.Services;
using Obrabex.ControlLibraries.DynamicTextControl;
using Obrabex.ControlLibraries.SecureMail.Windows;
using Obrabex.Libraries.Configuration.PolicySettings;
using Obrabex.Libraries.SessionManagement;

namespace Obrabex.Sdx.Office.Outlook.OperationalModes.EmailManagement
{
    using Outlook = Microsoft.Office.Interop.Outlook;

    internal static class EmailUtilities
    {
        public static bool ShouldSetEncryptionLabel(Outlook.MailItem parent)
        {
            // True when the parent is decrypted, or is encrypted and has no attachment; a null
            // parent gives false. The wrapper overload applies the same rule to the wrapper's own
            // fields.
            return parent != null &&
                   ( parent.ItemProperties.GetSwitchDecrypted() != null ||
                     ( parent.ItemProperties.GetSwitchEncrypted() != null && !parent.HasSwitchAttachment()) );
        }

        public static bool ShouldSetEncryptionLabel(ISdxItemWrapper parent)
        {
            return parent != null &&
                   ( parent.DecryptedSwitchMessage != null || 
                     ( parent.EncryptedSwitchMessage != null && !parent.HasSwitchAttachment) );
        }

        public static void ConfigureEmailState(ISdxItemWrapper sdxItemWrapper, Outlook.MailItem previousItem)
        {
            // Only unsent items get a reply or forward state.
            if (!sdxItemWrapper.IsSent)
            {
                var propertyAccessor = (sdxItemWrapper.Item as Outlook.MailItem)?.PropertyAccessor;
                // A null accessor does not throw here. The state read fails inside its catch and
                // yields 0, so neither branch runs.
                if (propertyAccessor.IsReplyPressed())
                {
                    sdxItemWrapper.SetReply(ShouldSetEncryptionLabel(previousItem));
                }
                else if (propertyAccessor.IsForwardPressed())
                {
                    sdxItemWrapper.SetForward(ShouldSetEncryptionLabel(previousItem));
                }
            }
        }

        public static bool CheckSensitivityReply(DecryptedSwitchMessage decryptedSwitchMessage, bool forward)
        {
            // A non-null, nonzero sensitivity shows an error with the reply or forward text and
            // blocks the action. A null message, or a missing or zero sensitivity, allows it.
            if (decryptedSwitchMessage != null && decryptedSwitchMessage.Sensitivity.HasValue)
            {
                if (decryptedSwitchMessage.Sensitivity.Value != 0)
                {
                    TaskDialogs.ShowErrorMessage(FileReaderCache.ObrabexFileReader["SensitivityPreventionTitle"],
                        forward
                            ? FileReaderCache.ObrabexFileReader["SensitivityPreventionForward"]
                            : FileReaderCache.ObrabexFileReader["SensitivityPreventionReply"],
                        TaskDialogCommonButtons.OK);
                    return false;
                }
            }

            return true; 
        }

        public static bool CheckSignedIntoSwitch(ISdxItemWrapper wrapper
            , IEsiSession session
            , IWrapperEvents wrapperEvents
            , IEmailSendSettings emailSendSettings
            , ISsoFactory ssoFactory)
        {
            // Sent items are checked only when they are replies; every other sent item passes.
            if (!wrapper.IsSent || wrapper.IsReply)
            {
                if (session.SessionStatus().IsSignedIn)
                {
                    return true;
                }
                var anonymousSendSetting = emailSendSettings.GetAnonymousSendSetting();
                // Under this setting a signed-out user is never prompted; the item is flagged
                // disabled and allowed to proceed.
                if (anonymousSendSetting == AnonymousSend.SendPlainIfNotSignedIn)
                {
                    wrapper.SwitchDisabledForItem = true;
                    return true;
                }
                // The dialog offers the plain-send choice only under SendPlainOnCancel. The
                // classification is refreshed after the dialog, whatever its result.
                var signInUserResult = TaskDialogs.SignInUser(anonymousSendSetting == AnonymousSend.SendPlainOnCancel, session, ssoFactory);
                wrapper.RefreshDefaultSecurityClassificationId();
                if (signInUserResult == SignInUserResult.Log_in)
                {
                    return true;
                }
                if (signInUserResult == SignInUserResult.DisabledForItem)
                {
                    wrapper.SwitchDisabledForItem = true;
                    return true;
                }
                // Cancel blocks only under SendPlainOnCancel. Cancel under any other setting, or
                // any result not listed here, falls through to return true. Inline responses are
                // not cancelled but still return false.
                if ( (signInUserResult == SignInUserResult.Cancel && anonymousSendSetting == AnonymousSend.SendPlainOnCancel) ||
                    signInUserResult == SignInUserResult.Register)
                {
                    if (!wrapper.IsInlineRepsonse)
                    {
                        CancelWrapperOpening(wrapper, wrapperEvents);
                    }
                    return false;
                }
            }
            return true;
        }

        private static void CancelWrapperOpening(ISdxItemWrapper wrapper, IWrapperEvents wrapperEvents)
        {
            // The normal opening handler is removed and replaced by one that cancels opening. The
            // anonymous handler is not kept, so it cannot be unsubscribed later.
            wrapper.Opening -= wrapperEvents.OnItemOpening;
            wrapper.Opening += (sdxItemWrapper, args) => { args.Cancel = true; };
        }
    }
}
