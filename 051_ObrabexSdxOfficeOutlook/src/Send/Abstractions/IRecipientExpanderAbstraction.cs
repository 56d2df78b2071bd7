/*
 * Expand takes an item wrapper abstraction and returns a RecipientResult, with timeout defaulting
 * to null and expandLists to true.
 */
using Obrabex.Libraries.Core;
using Obrabex.Sdx.Office.Outlook.Internal;
using System;

namespace Obrabex.Sdx.Office.Outlook.Send.Abstractions
{
    internal interface IRecipientExpanderAbstraction
    {
        RecipientResult Expand(ISdxItemWrapperAbstraction wrapperAbstraction, TimeSpan? timeout = null, bool expandLists = true);
    }
}
