namespace Obrabex.ControlLibraries.DialogViews.Models
{
    /// <summary>
    /// These values are passed to IConfigurationFactory.SelectConfiguration to choose the host
    /// settings.
    /// </summary>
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
        DemMechanismDialogConfig
    }
}
