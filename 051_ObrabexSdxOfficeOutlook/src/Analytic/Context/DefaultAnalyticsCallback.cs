/*
 * Supplies an IAnalyticsCallback whose methods have empty bodies. Code that holds a callback can
 * raise any event without a null check, and nothing reaches AnalyticsContext or any journey.
 */
namespace Obrabex.Sdx.Office.Outlook.Analytic.Context
{
    /// <summary>
    /// A no-op callback used where no journey should be recorded. Every event is ignored.
    /// </summary>
    internal class DefaultAnalyticsCallback : IAnalyticsCallback
    {
        public void DecryptionComplete()
        {
            
        }

        public void UserRevokedAccess()
        {
            
        }

        public void UserUnrevokedAccess()
        {
            
        }

        public void PermanentDecryptAccepted()
        {

        }

        public void PermanentDecryptPressed()
        {

        }

        public void PermanentDecryptCancelled()
        {

        }

        public void PolicyNoteCompleted()
        {

        }

        public void PolicyNoteAccepted()
        {

        }

        public void PolicyNoteDenied()
        {

        }

        public void UserClosedPreviewPane()
        {

        }

        /// <summary>
        /// Unlike the other callbacks, this builds no DecryptedSwitchAnalytics snapshot, so no
        /// window or mail item is read.
        /// </summary>
        public void SetDecryptedContext()
        {

        }
    }
}
