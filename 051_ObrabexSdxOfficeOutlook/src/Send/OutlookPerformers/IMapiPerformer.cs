/*
 * PerformMapiRetrievel takes an item wrapper and a MAPI id string, and returns a string array.
 */
using Obrabex.Sdx.Office.Outlook.Internal;
using Obrabex.Sdx.Office.Outlook.SecureMail;
using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;

namespace Obrabex.Sdx.Office.Outlook.Send.OutlookPerformers
{
    internal interface IMapiPerformer
    {
        string[] PerformMapiRetrievel(ISdxItemWrapper wrapper, string mapiId);
    }
}
