using System;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Emitters.LftEmitters
{
    /// <summary>
    /// Emits a progress message for LFT Downloading progress
    /// </summary>
    internal interface ILftProgressEmitter
    {
        /// <summary>
        /// Title and progress are passed as display text, not as numbers.
        /// </summary>
        void Emit(string title, string progress, Guid correlationId);
    }
}
