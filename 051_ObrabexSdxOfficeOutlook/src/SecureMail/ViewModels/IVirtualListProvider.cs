/*
 * Supplies a total count, and GetItems returns items from a start index for a given count.
 */
using System.Collections.Generic;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.ViewModels
{
    internal interface IVirtualListProvider<T>
    {
        int GetTotalCount();
        IEnumerable<T> GetItems(int start, int count);
    }
}
