/*
 * Keeps JSON-serialized values in a string MAPI property, reached through an Outlook
 * PropertyAccessor and the property's schema URI. StoreItem reads the current value as a JSON
 * list, appends the new item and writes the list back. RetrieveItems deserializes the value
 * directly as T. Both methods swallow every exception.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Microsoft.Office.Interop.Outlook;
using PropertyAccessor = Microsoft.Office.Interop.Outlook.PropertyAccessor;

namespace Obrabex.Sdx.Office.Outlook.SecureMail
{
    internal static class StoreInMapi<T>
    {
        /// <summary>
        /// This adds a persistent new item to the set of existing records.
        /// </summary>
        public static void StoreItem(T item, PropertyAccessor messageAccessor, string mapiUri)
        {
            var items = new List<T>();
            try
            {
                // The property is expected to hold a JSON array of T. A value that is not a
                // string, not valid JSON or the wrong shape sends the call to the catch path. A
                // JSON null also ends up there, because AddRange then throws.
                var existingTags = JsonConvert.DeserializeObject<List<T>>((string)messageAccessor.GetProperty(mapiUri));
                items.AddRange(existingTags);
                items.Add(item);
                messageAccessor.SetProperty(mapiUri, JsonConvert.SerializeObject(items));
            }
            catch
            {
                if (messageAccessor != null)
                {
                    // The fallback writes the single item on its own, not wrapped in a list, and
                    // replaces whatever was there. With a null accessor nothing is stored.
                    messageAccessor.SetProperty(mapiUri, JsonConvert.SerializeObject(item));
                }
            }
        }

        /// <summary>
        /// This retrieves all the persistent records stored in the email message.
        /// </summary>
        public static T RetrieveItems(PropertyAccessor messageAccessor, string mapiUri)
        {

            try
            {
                // Any failure, including a property that cannot be read, returns default(T), which
                // is null for reference types such as string[].
                return JsonConvert.DeserializeObject<T>((string)messageAccessor.GetProperty(mapiUri));
            }
            catch
            {
                return default(T);
            }
        }
    }
}
