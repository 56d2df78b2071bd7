using System;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Emitters.LftEmitters
{
    /// <summary>
    /// Emits a message when an lft file has been completely downloaded
    /// </summary>
    internal interface ILftCompletionEmitter
    {
        /// <summary>
        /// Reports the local path of a finished download under the correlation id of its request.
        /// </summary>
        void Emit(string filePath, Guid correlationId);
    }
}
