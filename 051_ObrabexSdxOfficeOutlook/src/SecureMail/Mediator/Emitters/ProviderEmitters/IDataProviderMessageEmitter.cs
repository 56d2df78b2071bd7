namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Emitters.ProviderEmitters
{
    /// <summary>
    /// Provides emitters for messages with the reply signature as used by the User Interface and the DLP components
    /// </summary>
    internal interface IDataProviderMessageEmitter
	{
		/// <summary>
		/// Gets an emitter that emits messages to acknowledge the successful DLP operation
		/// </summary>
		/// <returns>Message Emitter</returns>
		ICompletionEmitter DlpCompletionEmitter();

        /// <summary>
        /// Gets an emitter that emits messages to request and authentication tags
        /// </summary>
        /// <returns>Message Emitter</returns>
        IActiveDemInfoEmitter DlpTagRequestEmitter();

		/// <summary>
		/// Gets an emitter that emits messages to indicate the processing mechanism
		/// </summary>
		IActiveDemInfoEmitter DlpMechanismEmitter();

		/// <summary>
		/// Gets an emitter that emits messages to ask a question
		/// </summary>
		/// <returns>Message Emitter</returns>
		IActiveDemInfoEmitter DlpQuestionMessageEmitter();

		/// <summary>
		/// Gets an emitter that emits messages to request the security method
		/// </summary>
		/// <returns>Message Emitter</returns>
		IActiveDemInfoEmitter DlpSecurityMessageEmitter();

		/// <summary>
		/// Gets an emitter that emits messages to acknowledge the successful DLP reply
		/// </summary>
		/// <returns>Message Emitter</returns>
		IActiveDemInfoEmitter DlpPreventFailedMessageEmitter();
    }
}
