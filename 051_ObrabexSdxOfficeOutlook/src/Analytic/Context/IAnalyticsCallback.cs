/*
 * Callbacks for decryption, access revocation, permanent decrypt and policy note outcomes, plus
 * the preview pane closing and setting the decrypted context, each taking no arguments.
 */
namespace Obrabex.Sdx.Office.Outlook.Analytic.Context
{
    internal interface IAnalyticsCallback
    {
        void DecryptionComplete();
        void UserRevokedAccess();
        void UserUnrevokedAccess();
        void PermanentDecryptAccepted();
        void PermanentDecryptPressed();
        void PermanentDecryptCancelled();
        void PolicyNoteCompleted();
        void PolicyNoteAccepted();
        void PolicyNoteDenied();
        void UserClosedPreviewPane();
        void SetDecryptedContext();
    }
}
