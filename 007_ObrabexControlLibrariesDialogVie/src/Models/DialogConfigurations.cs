/*
 * Names each dialog kind that can be configured, plus a second set of names sharing the first
 * set's numbers, so either name selects the same configuration.
 */
namespace Obrabex.ControlLibraries.DialogViews.Models
{
    public enum DialogConfigurations
    {
        ClassificationConfig,
        ConfirmSendConfig,
        DlpMatchesNotifyConfig,
        DlpMatchesConfirmationConfig,
        EncryptionPromptConfig,
        MessageRestrictionsConfig,
        MlaPasswordConfig,
        NoDlpMatchesConfirmationConfig,
        ErrorDialogConfig,
        WarningDialogConfig,
        DemMechanismDialogConfig,

        // The names the dialog host (ViewHost's ObrabexView) passes for the same dialogs.
        Classification = ClassificationConfig,
        ConfirmSend = ConfirmSendConfig,
        DlpNotify = DlpMatchesNotifyConfig,
        DlpConfirm = DlpMatchesConfirmationConfig,
        /// <summary>
        /// Aliases share values with their targets, so one switch can't list an alias and its
        /// target as separate cases. Note that DlpListConfirm equals
        /// NoDlpMatchesConfirmationConfig.
        /// </summary>
        DlpListConfirm = NoDlpMatchesConfirmationConfig,
        Encryption = EncryptionPromptConfig,
        MessageRestrictions = MessageRestrictionsConfig,
        MlaPassword = MlaPasswordConfig,
        Error = ErrorDialogConfig,
        Warning = WarningDialogConfig,
        Mechanisms = DemMechanismDialogConfig
    }
}
