using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;

namespace Obrabex.ControlLibraries.UserDialogs
{
    #region Using Directives

    using System;

    #endregion

    /// <summary>
    /// Interface for confirmation prompts.
    /// </summary>
    public interface IObrabexDialog
    {
        /// <summary>
        /// Initialises and shows the user prompt for handling one or more DLP matches.
        /// </summary>
        /// <param name="securityMessage">Security confirmation message.</param>
        void AsClassificationSelection(DlpSecurityMessage securityMessage);

        /// <summary>
        /// Initialises and shows the user prompt for handling one or more DLP matches.
        /// </summary>
        /// <param name="securityMessage">Matches confirmation message.</param>
        void AsClassificationAndMatches(DlpSecurityMessage securityMessage);

        /// <summary>
        /// Initialises and shows the user prompt for handling one or more DLP text message matches.
        /// </summary>
        /// <param name="securityMessage">Matches confirmation message.</param>
        void AsMatchesConfirmation(DlpSecurityMessage securityMessage);

        /// <summary>
        /// Initialises and shows the user prompt for handling one or more DLP questions.
        /// </summary>
        /// <param name="questionMessage">Matches confirmation message.</param>
        void AsQuestionAndAnswerConfirmation(DlpQuestionMessage questionMessage);

        /// <summary>
        /// Initialises and shows the user prompt for handling one or more DLP questions with linked matches.
        /// </summary>
        /// <param name="questionMessage">Matches and Question confirmation message.</param>
        void AsQuestionAndMatchesConfirmation(DlpQuestionMessage questionMessage);

        /// <summary>
        /// Initialises and shows the user prompt for handling one or more DLP text message matches.
        /// </summary>
        /// <param name="tagRequestMessage">Tags confirmation message.</param>
        void AsMatchesConfirmation(DlpTagRequestMessage tagRequestMessage);

        /// <summary>
        /// Initialises and shows the user prompt for handling one or more DLP tags prompts.
        /// </summary>
        /// <param name="tagRequestMessage">Matches confirmation message.</param>
        void AsTagsSelection(DlpTagRequestMessage tagRequestMessage);

        /// <summary>
        /// Initialises and shows the user prompt for handling DLP checks sent from mechanisms that don't offer question answers.
        /// </summary>
        /// <param name="mechanismMessage">Matches confirmation message.</param>
        void AsMechanismSelection(DlpMechanismMessage mechanismMessage);

        /// <summary>
        /// Initialises and shows the user prompt for handling information based DLP matches - ie just an ok button.
        /// </summary>
        /// <param name="informationMessage">DLP information message.</param>
        void AsInformation(DlpInformationMessage informationMessage);

        /// <summary>
        /// Initialises and shows the user prompt for error based DLP matches.
        /// </summary>
        /// <param name="errorMessage">DLP error message.</param>
        void AsError(DlpErrorMessage errorMessage);

        /// <summary>
        /// Initialises and shows the user prompt for a general error.
        /// </summary>
        /// <param name="generalDisplayErrorMessage">General error message.</param>
        void AsError(GeneralDisplayErrorMessage generalDisplayErrorMessage);

        /// <summary>
        /// Initialises and shows the user prompt for an LFT error.
        /// </summary>
        /// <param name="generalDisplayErrorMessage">LFT error message.</param>
        void AsLftError(LftErrorMessage generalDisplayErrorMessage);

        /// <summary>
        /// Initialises and shows the user prompt for a general confirmation dialog.
        /// </summary>
        /// <param name="generalDisplayMessage">General display message.</param>
        void AsConfirmation(GeneralDisplayMessage generalDisplayMessage);

        /// <summary>
        /// Initialises and shows the user prompt for a message with RBP.
        /// </summary>
        /// <param name="rbpConnectionWarningMessage">RBP connection warning.</param>
        void AsRbpConnectionWarning(RbpConnectionWarningMessage rbpConnectionWarningMessage);

        /// <summary>
        /// Initialises and shows the user prompt for a message upsell prompt.
        /// </summary>
        /// <param name="messageRestrictionsMessage">Message restriction message.</param>
        void AsMessageRestriction(MessageRestrictionsMessage messageRestrictionsMessage);

        /// <summary>
        /// Initialises and shows the user prompt for a message send validation.
        /// </summary>
        /// <param name="sendValidationMessage">Message send validation message.</param>
        void AsMessageValidation(SendValidationMessage sendValidationMessage);

        /// <summary>
        /// Initialises and shows the user prompt for an LFT download prompt.
        /// </summary>
        /// <param name="lftMessage">LFT download message.</param>
        void AsLftDownload(LftDownloadMessage lftMessage);

        /// <summary>
        /// Initialises and shows the user prompt for an LFT downloaded message.
        /// </summary>
        /// <param name="lftMessage">LFT download complete message.</param>
        void AsLftCompleted(LftDownloadCompletedMessage lftMessage);

        /// <summary>
        /// Updates the display with new information about the in progress LFT download.
        /// </summary>
        /// <param name="lftMessage">LFT download message.</param>
        void UpdateLftDownload(LftDownloadMessage lftMessage);

        /// <summary>
        /// Prompts the user if they wish to cancel an LFT download.
        /// </summary>
        /// <param name="lftMessage">LFT download cancel message.</param>
        void LftConfirmCancel(LftDownloadCancelMessage lftMessage);

        /// <summary>
        /// Closes the dialog.
        /// </summary>
        void CloseDialog(bool closedByMessage = true);

        /// <summary>
        /// Returns a boolean indicating whether the modal dialog window has been constructed, and shown to the user.
        /// </summary>
        /// <returns><c>true</c> if the modal dialog window has been constructed, and shown to the user; otherwise <c>false</c>.</returns>
        bool IsVisible();

        /// <summary>
        /// Hides title toolbar buttons not required for the dlp dialog.
        /// </summary>
        /// <returns>IObrabexDialog.</returns>
        IObrabexDialog ConfigureForDlpDialog();

        /// <summary>
        /// Hides title toolbar buttons not required for the generic dialogs, used for display only.
        /// </summary>
        /// <returns>IObrabexDialog.</returns>
        IObrabexDialog ConfigureForInformationDialog();

        /// <summary>
        /// Gets or sets the action to be taken when the prompt becomes visible.
        /// </summary>
        Action PromptShown { get; set; }

        /// <summary>
        /// Gets or sets the action to be taken when the prompt is being closed.
        /// </summary>
        Action PromptClosing { get; set; }
    }
}
