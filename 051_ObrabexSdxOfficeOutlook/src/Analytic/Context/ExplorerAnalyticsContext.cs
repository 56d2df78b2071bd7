using Obrabex.Sdx.Office.Outlook.Analytic.Journey;
using Obrabex.Sdx.Office.Outlook.Wrappers;
using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;
using Microsoft.Office.Interop.Outlook;
using System.Collections.Generic;

namespace Obrabex.Sdx.Office.Outlook.Analytic.Context
{
    /// <summary>
    /// Monitors an Explorer and provides a Mechanism for Restoring the Journey
    /// </summary>
    internal class ExplorerAnalyticsContext
    {
        /// <summary>
        /// The dictionary is static and keyed by Explorer, so it is shared across instances and
        /// only ever overwritten, never cleared here; it keeps the last MailItem seen in each
        /// explorer.
        /// </summary>
        private static readonly Dictionary<Explorer, MailItem> ExplorerDictionary = new Dictionary<Explorer, MailItem>();

        private ExplorerAnalyticsContext()
        {
        }

        /// <summary>
        /// Creates a Mail Session from an existing ExplorerAnalytics Context
        /// </summary>
        public void CreateMailSession(SdxExplorerWrapper explorerWrapper, IEmailJourney emailJourney)
        {
            if (explorerWrapper != null)
            {
                if (explorerWrapper.Item is Explorer explorer)
                {
                    // When the explorer has no entry yet, lastItem stays null, which counts as a
                    // new selection.
                    ExplorerDictionary.TryGetValue(explorer, out var lastItem);

                    // Outlook collections are 1-based, so Selection[1] is the first selected item;
                    // an empty selection leaves the journey unchanged.
                    if (explorer.Selection.Count > 0)
                    {
                        if (explorer.Selection[1] is MailItem newItem)
                        {
                            // Comparing EntryID means reselecting the same message does not
                            // restart its journey.
                            if (lastItem == null || newItem.EntryID != lastItem.EntryID)
                            {
                                // The previous journey is ended and removed before the new one is
                                // registered, so each explorer has at most one active journey.
                                DisposeSession(explorerWrapper);
                                ExplorerDictionary[explorer] = newItem;
                                Journeys.AddPointOfInterest<IEmailJourney>(explorerWrapper, emailJourney);
                                emailJourney.EmailJourneyStarted();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Disposes the Session if the Explorer Wrapper's Selection has changed.
        /// </summary>
        public static void DisposeSession(SdxExplorerWrapper explorerWrapper)
        {
            var emailJourney = Journeys.RetrievePointOfInterest<IEmailJourney>(explorerWrapper, true);
            emailJourney?.EmailJourneyEnded();
        }

        /// <summary>
        /// Returns the Session associated with the Explorer Wrapper.
        /// </summary>
        public static IEmailJourney SessionEntry(SdxExplorerWrapper explorerWrapper)
        {
            // A DefaultEmailJourney is returned when none is registered, so callers never get null
            // here.
            return Journeys.RetrievePointOfInterest<IEmailJourney>(explorerWrapper, false) ?? new DefaultEmailJourney();
        }
        
        /// <summary>
        /// Returns the Session associated with the ActiveExplorer.
        /// </summary>
        public static IEmailJourney SessionEntry()
        {
            // ActiveExplorer may return a wrapper-less explorer, which gives the default journey.
            var sdxExplorerWrapper = Globals.SwitchAddin.OperationalMode.GetWrapperForExplorer(Globals.SwitchAddin.Application.ActiveExplorer());

            // Unlike the overload that takes a wrapper, this path may return null when a wrapper
            // exists but has no journey registered.
            return sdxExplorerWrapper == null 
                ? new DefaultEmailJourney()
                : Journeys.RetrievePointOfInterest<IEmailJourney>(sdxExplorerWrapper, false);
        }

        /// <summary>
        /// Returns a new Instance of this class.
        /// </summary>
        public static ExplorerAnalyticsContext Create()
        {
            return new ExplorerAnalyticsContext();
        }
    }
}
