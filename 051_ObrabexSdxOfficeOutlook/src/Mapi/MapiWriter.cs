/*
 * Writes add-in data onto an Outlook item's MAPI properties: a plain email state value, a set of
 * non-persistent tags, and fields of the compressed JSON record kept by JsonMapiMaker. The JSON
 * writers read the record, replace one field and store it back, so the other fields survive. A
 * null property accessor makes each public method return without writing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obrabex.Sdx.Office.Outlook.SecureMail;
using Obrabex.Sdx.Rbp.Client.Models;
using Obrabex.Sdx.ClientServer.CommonData.Eval;

namespace Obrabex.Sdx.Office.Outlook.Mapi
{
    using Outlook = Microsoft.Office.Interop.Outlook;

    internal static class MapiWriter
    {
        public static void StoreTags(this Outlook.PropertyAccessor propertyAccessor, string[] tags)
        {
            if(propertyAccessor == null)
            {
                return;
            }

            // Only the given tags that ActiveDEMHelper does not mark as persistent go into this
            // property, and this happens before any merging.
            StoreNonPersistentTags(propertyAccessor, tags);

            // The given tags come first, followed by stored tags that are not already present.
            // Given A,B and stored B,C, the result is A,B,C. Duplicates within the given tags are
            // kept.
            var currentTags = new List<string>(tags);
            var mapiTags = StoreInMapi<string[]>.RetrieveItems(propertyAccessor, "http://schemas.microsoft.com/mapi/proptag/0x7D25001E");
            if (mapiTags != null)
            {
                foreach (var mapiTag in mapiTags)
                {
                    if (!currentTags.Contains(mapiTag))
                    {
                        currentTags.Add(mapiTag);
                    }
                }
            }

            var mapiData = JsonMapiMaker.RetrieveMapiJson(propertyAccessor);
            mapiData.Tags = currentTags;

            JsonMapiMaker.StoreUpdateMapiData(propertyAccessor,mapiData);
        }

        private static void StoreNonPersistentTags(Outlook.PropertyAccessor propertyAccessor, IEnumerable<string> demTags)
        {
            StoreInMapi<string[]>.StoreItem(demTags.Where(tag => !ActiveDEMHelper.IsTagPersistent(tag)).ToArray(), propertyAccessor, "http://schemas.microsoft.com/mapi/proptag/0x7D22001E");
        }

        /// <summary>
        /// This stores the email state in the MAPI
        /// </summary>
        public static void StoreEmailState(this Outlook.PropertyAccessor propertyAccessor, int value)
        {
            if (propertyAccessor == null)
                return;

            propertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/string/{FFF40745-D92F-4C11-9E14-92701F001EB3}/emailstate", value.ToString());
        }

        public static void StoreOriginalRecipients(this Outlook.PropertyAccessor propertyAccessor, IEnumerable<Recipient> filteredOriginalRecipients)
        {
            if (propertyAccessor == null)
                return;

            // The recipients are copied into a new list, so later changes to the caller's sequence
            // do not reach the stored record.
            var newRecipients = new List<Recipient>(filteredOriginalRecipients);

            var mapiData = JsonMapiMaker.RetrieveMapiJson(propertyAccessor);
            mapiData.OriginalRecipients = newRecipients;

            JsonMapiMaker.StoreUpdateMapiData(propertyAccessor, mapiData);
        }
    }
}
