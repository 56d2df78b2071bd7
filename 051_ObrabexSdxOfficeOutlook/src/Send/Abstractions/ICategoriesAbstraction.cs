/*
 * Enumerable set of ICategoryAbstraction items, where Add takes a name plus untyped color and
 * shortcut-key objects.
 */
using System.Collections.Generic;
using Microsoft.Office.Interop.Outlook;

namespace Obrabex.Sdx.Office.Outlook.Send.Abstractions
{
    internal interface ICategoriesAbstraction : IEnumerable<ICategoryAbstraction>
    {
        ICategoryAbstraction Add(string name, object color, object shortcutKey);
    }
}
