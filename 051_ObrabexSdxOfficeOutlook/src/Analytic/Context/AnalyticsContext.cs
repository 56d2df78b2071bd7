/*
 * Links Outlook mail items to email journey objects through the static Journeys registry. A mail
 * item is keyed by its EntryID when it is an Outlook MailItem with a non-null EntryID, and by the
 * object itself otherwise. Lookups try the EntryID key, then the object key, then fall back to a
 * new DefaultEmailJourney, so every SessionEntry overload returns a non-null journey. The
 * parameterless SessionEntry finds the mail item from the active inspector or the active
 * explorer's inline response. Registrations are reference counted in Journeys, so each
 * CreateMailSession call needs a matching DisposeSession to free its key.
 */
using Obrabex.Sdx.Office.Outlook.Analytic.Journey;
using Obrabex.Sdx.Office.Outlook.Wrappers;

namespace Obrabex.Sdx.Office.Outlook.Analytic.Context
{
    internal sealed class AnalyticsContext
    {
        /// <summary>
        /// Instances come only from Create, which lets CreateMailSession be chained as
        /// Create().CreateMailSession(...).
        /// </summary>
        private AnalyticsContext()
        {
        }

        /// <summary>
        /// If the key is already registered, Journeys only raises its count and the emailJourney
        /// passed here is dropped, so the first journey stays in use.
        /// </summary>
        public AnalyticsContext CreateMailSession(object mailItem, IEmailJourney emailJourney)
        {
            if (mailItem != null)
            {
                Journeys.AddPointOfInterest<IEmailJourney>((mailItem as Microsoft.Office.Interop.Outlook.MailItem)?.EntryID ?? mailItem, emailJourney);
            }
            return this;
        }

        public static bool ContainsMailSession(object mailItem)
        {
            return Journeys.Contains((mailItem as Microsoft.Office.Interop.Outlook.MailItem)?.EntryID ?? mailItem);
        }

        public static void DisposeSession(object mailItem)
        {
            if (mailItem != null)
            {
                // Both possible keys are released; a key that is null or not registered is
                // skipped, so only the key used at registration loses one count.
                Journeys.RemovePointOfInterest<IEmailJourney>((mailItem as Microsoft.Office.Interop.Outlook.MailItem)?.EntryID);
                Journeys.RemovePointOfInterest<IEmailJourney>(mailItem);
            }
        }

        /// <summary>
        /// The EntryID lookup comes first because CreateMailSession prefers that key; for a
        /// non-MailItem the first lookup gets null and returns default.
        /// </summary>
        public static IEmailJourney SessionEntry(object mailItem)
        {
            return Journeys.RetrievePointOfInterest<IEmailJourney>((mailItem as Microsoft.Office.Interop.Outlook.MailItem)?.EntryID) ??
                   Journeys.RetrievePointOfInterest<IEmailJourney>(mailItem) ??
                   new DefaultEmailJourney();
        }

        public static IEmailJourney SessionEntry(SdxExplorerWrapper explorerWrapper)
        {
            if (explorerWrapper != null)
            {
                // Selection is indexed from 1, so Selection[1] is the first selected item, and
                // only a MailItem there is looked up.
                if(explorerWrapper.Item is Microsoft.Office.Interop.Outlook.Explorer explorer)
                {
                    if(explorer.Selection.Count > 0 && explorer.Selection[1] is Microsoft.Office.Interop.Outlook.MailItem item)
                    {
                        return Journeys.RetrievePointOfInterest<IEmailJourney>(item.EntryID) ??
                               Journeys.RetrievePointOfInterest<IEmailJourney>(item) ??
                               new DefaultEmailJourney();
                    }
                }
            }
            // With a null wrapper the lookup gets null, returns default, and a DefaultEmailJourney
            // is created.
            return Journeys.RetrievePointOfInterest<IEmailJourney>(explorerWrapper) ?? new DefaultEmailJourney();
        }

        public static IEmailJourney SessionEntry()
        {
            var window = Globals.SwitchAddin.Application.ActiveWindow();
            if (window is Microsoft.Office.Interop.Outlook.Inspector inspector)
            {
                if (inspector.CurrentItem is Microsoft.Office.Interop.Outlook.MailItem item)
                {
                    return SessionEntry(item);
                }
            }

            if (window is Microsoft.Office.Interop.Outlook.Explorer explorer)
            {
                if (explorer.ActiveInlineResponse is Microsoft.Office.Interop.Outlook.MailItem item)
                {
                    return SessionEntry(item);
                }
            }

            // The cast picks the explorer-wrapper overload; with null it skips straight to the
            // DefaultEmailJourney fallback.
            return SessionEntry((SdxExplorerWrapper)null);
        }

        public static AnalyticsContext Create()
        {
            return new AnalyticsContext();
        }
    }
}
