using Obrabex.Libraries.Core;
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using System;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Emitters.DialogEmitters
{
    /// <summary>
    /// Sends a dialog message for the DEM info, tagged with the correlation id that the reply must
    /// carry.
    /// </summary>
    public interface IEmitter
    {
        void Emit(ActiveDEMInfo activeDemInfo, Guid correlationId);
    }

	/// <summary>
	/// Provides emitters for messages with the reply signature as used by the User Interface and the DLP components
	/// </summary>
	internal interface IDialogMessageEmitter
	{
		/// <summary>
		/// Gets an emitter that emits messages to send content to the User Interface
		/// </summary>
		/// <returns>Message Emitter</returns>
		IEmitter ContentEmitter();

		/// <summary>
		/// Gets an emitter that emits messages to request an authentication tag from the user interface
		/// </summary>
		/// <returns>Message Emitter</returns>
		IEmitter TagRequestEmitter();

		/// <summary>
		/// Gets an emitter that emits messages to request a password from the user interface
		/// </summary>
		IEmitter SecurityRequestEmitter();

	    /// <summary>
	    /// Gets an emitter that emits messages to tell the user interface that a security method will be used
	    /// </summary>
	    IEmitter MechanismMessageEmitter();

		/// <summary>
		/// Gets an emitter that emits messages to ask a question to the User Interface
		/// </summary>
		/// <returns>Message Emitter</returns>
		IEmitter QuestionEmitter();

		/// <summary>
		/// Gets an emitter that emits messages with information about a fatal error
		/// </summary>
		/// <returns>Message Emitter</returns>
	    IEmitter ErrorEmitter();

		/// <summary>
		/// Gets an emitter that emits messages to tell the User Interface that the prevent send part has finished
		/// </summary>
		/// <returns>Message Emitter</returns>
		IEmitter PreventFailedEmitter();
		
	}
}
