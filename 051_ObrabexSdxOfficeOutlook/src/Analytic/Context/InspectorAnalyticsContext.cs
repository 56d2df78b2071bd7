using Obrabex.Sdx.Office.Outlook.Analytic.Journey;
using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;
using Microsoft.Office.Interop.Outlook;

namespace Obrabex.Sdx.Office.Outlook.Analytic.Context
{
    /// <summary>
    /// Maintains an Inspector's Analytic Context.
    /// </summary>
    internal class InspectorAnalyticsContext
    {
        private InspectorAnalyticsContext()
        {
        }

        /// <summary>
        /// Creates a Mail Session from an existing InspectorAnalytics Context
        /// </summary>
        public InspectorAnalyticsContext CreateMailSession(ISdxWrapper inspector, IEmailJourney emailJourney)
        {
            if (inspector != null)
            {
                // Adding a journey here does not end any earlier one on the same wrapper, so call
                // DisposeMailSession first if one may exist.
                Journeys.AddPointOfInterest<IEmailJourney>(inspector, emailJourney);
                emailJourney.EmailJourneyStarted();
            }

            return this;
        }

        /// <summary>
        /// Disposes the Email Journey associated with the Wrapper.
        /// </summary>
        public static void DisposeMailSession(ISdxWrapper wrapper)
        {
            // Passing true removes the journey while retrieving it, so a second call finds nothing
            // and does nothing.
            var emailJourney = Journeys.RetrievePointOfInterest<IEmailJourney>(wrapper, true);
            emailJourney?.EmailJourneyEnded();
        }

        /// <summary>
        /// Returns the Email Journey from a <see cref="ISdxWrapper"/>
        /// </summary>
        public static IEmailJourney SessionEntry(ISdxWrapper wrapper)
        {
            return Journeys.RetrievePointOfInterest<IEmailJourney>(wrapper, false) ?? new DefaultEmailJourney();
        }

        /// <summary>
        /// Returns the Email Journey from the ActiveInspector
        /// </summary>
        public static IEmailJourney SessionEntry()
        {
            ISdxItemWrapper inspectorMailItemWrapper = null;
            
            // Only an active inspector showing a MailItem gets a wrapper; otherwise a null wrapper
            // is passed on and the default journey results.
            if (Globals.SwitchAddin.Application.ActiveInspector() is Inspector inspector && inspector.CurrentItem is MailItem item)
            {
                inspectorMailItemWrapper = Globals.SwitchAddin.OperationalMode.GetWrapperForItem(item).As<ISdxItemWrapper>();
            }

            return SessionEntry(inspectorMailItemWrapper);
        }

        /// <summary>
        /// Creates an instance of this class.
        /// </summary>
        public static InspectorAnalyticsContext Create()
        {
            return new InspectorAnalyticsContext();
        }
    }
}
