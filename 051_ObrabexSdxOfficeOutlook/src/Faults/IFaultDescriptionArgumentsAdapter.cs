/*
 * Gets the description arguments, as an object array, for one Fault subtype T.
 */
using Obrabex.Libraries.Core;

namespace Obrabex.Sdx.Office.Outlook.Faults
{
    internal interface IFaultDescriptionArgumentsAdapter<T> where T : Fault
    {
        object[] GetArguments(T fault);
    }
}
