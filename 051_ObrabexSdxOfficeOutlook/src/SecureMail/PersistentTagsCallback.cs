/*
 * Merges the persistent tags from a given list into a JSON string array kept in one MAPI property
 * of a message. The existing array is read first, and the property is written back only when the
 * list grew.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Obrabex.Sdx.ClientServer.CommonData;
using Obrabex.Sdx.ClientServer.CommonData.Eval;
using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json;
using PropertyAccessor = Microsoft.Office.Interop.Outlook.PropertyAccessor;

namespace Obrabex.Sdx.Office.Outlook.SecureMail
{
    internal sealed class PersistentTagsCallback : IPersistentTagsCallback
    {
        private readonly PropertyAccessor _propertyAccessor;

        public PersistentTagsCallback(PropertyAccessor propertyAccessor)
        {
            _propertyAccessor = propertyAccessor;
        }

        public void Resolve(string[] tags)
        {
            // A missing or unreadable property counts as an empty list.
            string[] overallTags = StoreInMapi<string[]>.RetrieveItems(_propertyAccessor, "http://schemas.microsoft.com/mapi/proptag/0x7D25001E") ?? Array.Empty<string>();

            var updatedTags = new List<string>(overallTags);

            foreach (string tag in tags)
            {
                // Tags are added only if ActiveDEMHelper says they are persistent. The exact,
                // case-sensitive Contains skips duplicates, whether they come from the stored list
                // or from repeats in the input.
                if (ActiveDEMHelper.IsTagPersistent(tag) && !updatedTags.Contains(tag))
                {
                    updatedTags.Add(tag);
                }
            }

            // Writing only on change leaves the property untouched when nothing new was added.
            if (updatedTags.Any() && !updatedTags.SequenceEqual(overallTags))
            {
                // The whole merged array is handed to StoreItem as a single item.
                StoreInMapi<string[]>.StoreItem(updatedTags.ToArray(), _propertyAccessor, "http://schemas.microsoft.com/mapi/proptag/0x7D25001E");
            }
        }
    }
}
