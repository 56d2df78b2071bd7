/*
 * Records Outlook-wide events that are not tied to an email. Each instance generates one session
 * id at construction and stores every event with that id under Category.Outlook.
 */
using Obrabex.Sdx.Office.Outlook.Analytic.Id;
using Obrabex.Sdx.Office.Outlook.Analytic.Stores;

namespace Obrabex.Sdx.Office.Outlook.Analytic.Journey
{
    internal sealed class OutlookJourney : IOutlookJourney
    {
        private readonly IAnalyticsStore _store;
        private readonly string _sessionId;

        public OutlookJourney(IAnalyticsStore store)
        {
            _store = store;
            // Format "n" produces 32 hex digits with no hyphens. The id stays the same for the
            // lifetime of the instance.
            _sessionId = System.Guid.NewGuid().ToString("n");
        }


        public void AuthenticationButtonInRibbonPressed()
        {
            _store.Store(AnalyticJourneyId.AuthenticationButtonInRibbonPressed, _sessionId, Category.Outlook);
        }

        public void AuthenticationButtonInBackStagePressed()
        {
            _store.Store(AnalyticJourneyId.AuthenticationButtonInBackstagePressed, _sessionId, Category.Outlook);
        }
    }
}
