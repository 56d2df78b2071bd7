using System;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Emitters.LftEmitters
{
    /// <summary>
    /// Emits a message from a thrown exception during LFT downloading
    /// </summary>
    internal interface ILftErrorEmitter
    { 
        /// <summary>
        /// Wraps the exception in an error message for the download with this correlation id.
        /// </summary>
        void Emit(Exception ex, Guid correlationId);
    }
}
