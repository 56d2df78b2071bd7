/*
 * Builds the dialog host settings for each DialogConfigurations value. SelectConfiguration maps
 * the requested dialog kind to a Configuration carrying the OK button text, the window height and
 * whether Cancel is shown. The button text is looked up by key through
 * FileReaderCache.ObrabexFileReader at the time of each call, so every call returns a new object.
 */
using Obrabex.ControlLibraries.DialogViews.Models;

namespace Obrabex.ControlLibraries.DialogViews
{
    using DynamicTextControl;

    public class ConfigurationFactory : IConfigurationFactory
    {
        /// <summary>
        /// Any value not listed falls to the default branch, which gives OK text with a 220 by 600
        /// window and both buttons shown.
        /// </summary>
        public IConfigureHost SelectConfiguration(DialogConfigurations config)
        {
            switch (config)
            {
                case DialogConfigurations.ClassificationConfig:
                    // Arguments left out take the Configuration defaults: height 220, width 600,
                    // OK shown, Cancel shown.
                    return new Configuration(FileReaderCache.ObrabexFileReader["WpfOK"], showCancel: true);
                case DialogConfigurations.DemMechanismDialogConfig:
                    return new Configuration(FileReaderCache.ObrabexFileReader["DialogButtonSend"], showCancel: true);
                case DialogConfigurations.ConfirmSendConfig:
                    return new Configuration(FileReaderCache.ObrabexFileReader["WpfRequestAccessButton"], 420, showCancel: true);
                case DialogConfigurations.DlpMatchesNotifyConfig:
                    // Same 420 height as the confirmation case below, but with Cancel hidden.
                    return new Configuration(FileReaderCache.ObrabexFileReader["WpfOK"], 420, showCancel: false);
                case DialogConfigurations.DlpMatchesConfirmationConfig:
                    // Leaving out showCancel means Cancel is still shown, because its default is
                    // true.
                    return new Configuration(FileReaderCache.ObrabexFileReader["WpfOK"], 420);
                case DialogConfigurations.NoDlpMatchesConfirmationConfig:
                    return new Configuration(FileReaderCache.ObrabexFileReader["WpfOK"]);
                case DialogConfigurations.EncryptionPromptConfig:
                    return new Configuration(FileReaderCache.ObrabexFileReader["WpfRequestAccessButton"]);
                case DialogConfigurations.MessageRestrictionsConfig:
                    return new Configuration(FileReaderCache.ObrabexFileReader["WpfSaveSettings"]);
                case DialogConfigurations.MlaPasswordConfig:
                    return new Configuration(FileReaderCache.ObrabexFileReader["WpfRequestAccessButton"]);
                case DialogConfigurations.ErrorDialogConfig:
                    // This is the only case here that uses the close-button text, and it hides
                    // Cancel.
                    return new Configuration(FileReaderCache.ObrabexFileReader["WpfCloseButton"], showCancel: false);
                case DialogConfigurations.WarningDialogConfig:
                    return new Configuration(FileReaderCache.ObrabexFileReader["WpfOK"]);
                default:
                    return new Configuration(FileReaderCache.ObrabexFileReader["WpfOK"]);
            }
        }
    }
}
