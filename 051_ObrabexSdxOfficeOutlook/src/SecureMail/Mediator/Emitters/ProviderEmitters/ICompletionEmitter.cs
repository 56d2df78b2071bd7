using Obrabex.Sdx.Office.Outlook.Internal;
using Obrabex.Sdx.Office.Outlook.DataContracts;
using System;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Emitters.ProviderEmitters
{
	/// <summary>
	///     Provides an emitter for Emitting messages indicating the success of a dlp operation
	/// </summary>
	internal interface ICompletionEmitter
	{
		/// <summary>
		/// Emits a message to the DLP indicating success
		/// </summary>
		/// <param name="correlationId">The id to reply with</param>
		/// <param name="demInfo">The DEMInfo to send</param>
		void Emit(Guid correlationId, DemInfo demInfo);
	}
}
