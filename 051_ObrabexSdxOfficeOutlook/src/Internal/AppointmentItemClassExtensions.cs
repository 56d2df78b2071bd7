using Obrabex.libraries.OutlookDeveloperFramework.Com;
using Microsoft.Office.Interop.Outlook;

namespace Obrabex.Sdx.Office.Outlook.Internal
{
    /// <summary>
    /// Contains AppointmentItem class extension methods.
    /// </summary>
    internal static class AppointmentItemClassExtensions
    {
        public static void RemoveAllRecipients(this AppointmentItem item) => RemoveAll(item.Recipients);

        /// <summary>Empties a recipients collection (appointments and, via MailItemExtensions, mail items).</summary>
        internal static void RemoveAll(Recipients recipients)
        {
            // The wrapper releases the Recipients COM object when disposed.
            using (ComObjectWrapper<Recipients> outlookRecipients = recipients.WithComCleanup())
            {
                // Always removing index 1 empties the collection, because removal shifts the
                // remaining items down.
                while (outlookRecipients.Resource.Count != 0)
                {
                    outlookRecipients.Resource.Remove(1);
                }
            }
        }
    }
}
