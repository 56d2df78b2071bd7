/*
 * Routes analytics events from a window wrapper to the email journey that AnalyticsContext finds
 * for the wrapper's Item. Every call reads Item again and repeats the lookup, so no journey is
 * cached. When Item is not a MailItem, only the object itself is tried as a key. When no session
 * is found, a new DefaultEmailJourney receives the event.
 */
using Obrabex.Sdx.Office.Outlook.Analytic.Journey;
using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;

namespace Obrabex.Sdx.Office.Outlook.Analytic.Context
{
    /// <summary>
    /// Forwards events for an inspector window to the journey keyed by the wrapper's item. The
    /// lookup tries EntryID first and then the item itself.
    /// </summary>
    internal class InspectorAnalyticsCallback : IAnalyticsCallback
    {
        /// <summary>
        /// Must not be null, because every method dereferences it to read Item.
        /// </summary>
        private readonly ISdxWrapper _wrapper;

        public InspectorAnalyticsCallback(ISdxWrapper wrapper)
        {
            _wrapper = wrapper;
        }

        /// <summary>
        /// A completed decryption is recorded through the journey's PackageDecrypted method.
        /// </summary>
        public void DecryptionComplete()
        {
            AnalyticsContext.SessionEntry(_wrapper.Item).PackageDecrypted();
        }

        public void UserRevokedAccess()
        {
            AnalyticsContext.SessionEntry(_wrapper.Item).UserRevokedAccess();
        }

        public void UserUnrevokedAccess()
        {
            AnalyticsContext.SessionEntry(_wrapper.Item).UserUnrevokedAccess();
        }

        public void PermanentDecryptAccepted()
        {
            AnalyticsContext.SessionEntry(_wrapper.Item).PermanentDecryptAccepted();
        }

        public void PermanentDecryptPressed()
        {
            AnalyticsContext.SessionEntry(_wrapper.Item).PermanentDecryptPressed();
        }

        public void PermanentDecryptCancelled()
        {
            AnalyticsContext.SessionEntry(_wrapper.Item).PermanentDecryptCancelled();
        }

        public void PolicyNoteCompleted()
        {
            AnalyticsContext.SessionEntry(_wrapper.Item).PolicyNoteCompleted();
        }

        public void PolicyNoteAccepted()
        {
            AnalyticsContext.SessionEntry(_wrapper.Item).PolicyNoteAccepted();
        }

        public void PolicyNoteDenied()
        {
            AnalyticsContext.SessionEntry(_wrapper.Item).PolicyNoteDenied();
        }

        public void UserClosedPreviewPane()
        {
            AnalyticsContext.SessionEntry(_wrapper.Item).UserClosedPreviewPane();
        }

        /// <summary>
        /// Passing the ISdxWrapper selects the overload that reads the MailItem directly and lets
        /// its lookup exceptions propagate to the caller.
        /// </summary>
        public void SetDecryptedContext()
        {
            // The sender and message id are read from the mail item at call time.
            AnalyticsContext.SessionEntry(_wrapper.Item).SetDecryptedAnalytics(DecryptedSwitchAnalytics.CreateFromWrapper(_wrapper));
        }
    }
}
