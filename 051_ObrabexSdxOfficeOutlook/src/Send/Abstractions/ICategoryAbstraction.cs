/*
 * Exposes only a category's name, as a read-only string.
 */
using Microsoft.Office.Interop.Outlook;

namespace Obrabex.Sdx.Office.Outlook.Send.Abstractions
{
    internal interface ICategoryAbstraction
    {
        string Name { get; }
    }
}
