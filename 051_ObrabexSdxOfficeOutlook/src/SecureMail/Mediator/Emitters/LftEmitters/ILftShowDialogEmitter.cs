using System;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Emitters.LftEmitters
{
    /// <summary>
    /// Emits a message instructing the UI to show the large file transfer dialog
    /// </summary>
    internal interface ILftShowDialogEmitter
    {       
        /// <summary>
        /// The parent handle lets the dialog be owned by the calling window.
        /// </summary>
        void Emit(string title, string progress, string filePath, Guid correlationId, IntPtr parentHandle);
    }
}
