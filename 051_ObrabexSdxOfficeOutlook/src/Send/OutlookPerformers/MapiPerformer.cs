/*
 * Reads a string array stored under the given MAPI id on the item, using the property accessor
 * that PropertyAccessorFinder finds for the wrapper.
 */
using Obrabex.Sdx.Office.Outlook.Mapi;
using Obrabex.Sdx.Office.Outlook.SecureMail;
using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;

namespace Obrabex.Sdx.Office.Outlook.Send.OutlookPerformers
{
    sealed class MapiPerformer : IMapiPerformer
    {
        public string[] PerformMapiRetrievel(ISdxItemWrapper wrapper, string mapiId)
        {
            return StoreInMapi<string[]>.RetrieveItems(PropertyAccessorFinder.Find(wrapper), mapiId);
        }
    }
}
