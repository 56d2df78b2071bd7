/*
 * Routes explorer-window analytics events into the email journey that AnalyticsContext resolves
 * for this explorer. No journey is cached. Each method resolves the session again from the
 * explorer's current selection and then invokes the matching journey method, so an event goes to
 * whichever mail is selected when the call runs. The wrapper itself is used as the lookup key only
 * when no mail is selected.
 */
using Obrabex.Sdx.Office.Outlook.Analytic.Journey;
using Obrabex.Sdx.Office.Outlook.Wrappers;

namespace Obrabex.Sdx.Office.Outlook.Analytic.Context
{
    /// <summary>
    /// Forwards preview-pane events to the journey of the first selected mail in the explorer. If
    /// no session is found, a DefaultEmailJourney absorbs the call.
    /// </summary>
    internal class AnalyticsCallback : IAnalyticsCallback
    {
        /// <summary>
        /// This wrapper is passed to SessionEntry on every call. A null wrapper is not rejected
        /// here, and it makes every lookup fall back to a new default journey.
        /// </summary>
        private readonly SdxExplorerWrapper _explorerWrapper;

        public AnalyticsCallback(SdxExplorerWrapper explorerWrapper)
        {
            _explorerWrapper = explorerWrapper;
        }

        /// <summary>
        /// The event name differs from the journey method here: a completed decryption is recorded
        /// as PackageDecrypted.
        /// </summary>
        public void DecryptionComplete()
        {
            AnalyticsContext.SessionEntry(_explorerWrapper).PackageDecrypted();
        }

        public void PermanentDecryptAccepted()
        {
            AnalyticsContext.SessionEntry(_explorerWrapper).PermanentDecryptAccepted();
        }

        public void PermanentDecryptPressed()
        {
            AnalyticsContext.SessionEntry(_explorerWrapper).PermanentDecryptPressed();
        }

        public void PermanentDecryptCancelled()
        {
            AnalyticsContext.SessionEntry(_explorerWrapper).PermanentDecryptCancelled();
        }

        public void PolicyNoteAccepted()
        {
            AnalyticsContext.SessionEntry(_explorerWrapper).PolicyNoteAccepted();
        }

        public void PolicyNoteCompleted()
        {
            AnalyticsContext.SessionEntry(_explorerWrapper).PolicyNoteCompleted();
        }

        public void PolicyNoteDenied()
        {
            AnalyticsContext.SessionEntry(_explorerWrapper).PolicyNoteDenied();
        }

        public void UserClosedPreviewPane()
        {
            AnalyticsContext.SessionEntry(_explorerWrapper).UserClosedPreviewPane();
        }

        public void SetDecryptedContext()
        {
            // The snapshot is taken from the explorer's current preview and selection when this is
            // called.
            AnalyticsContext.SessionEntry(_explorerWrapper).SetDecryptedAnalytics(DecryptedSwitchAnalytics.CreateFromWrapper(_explorerWrapper));
        }

        public void UserRevokedAccess()
        {
            AnalyticsContext.SessionEntry(_explorerWrapper).UserRevokedAccess();
        }

        public void UserUnrevokedAccess()
        {
            AnalyticsContext.SessionEntry(_explorerWrapper).UserUnrevokedAccess();
        }
    }
}
