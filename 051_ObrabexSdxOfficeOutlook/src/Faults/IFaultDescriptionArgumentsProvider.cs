/*
 * Gets description arguments for any Fault, returning a Maybe so that a fault without arguments
 * can give none.
 */
using Obrabex.Libraries.Core;
using Obrabex.Libraries.Core.Functional;

namespace Obrabex.Sdx.Office.Outlook.Faults
{
    internal interface IFaultDescriptionArgumentsProvider
    {
        Maybe<object[]> GetArguments(Fault fault);
    }
}
