/*
 * Adapts RecipientExpander to IRecipientExpanderAbstraction. Each instance creates its own
 * expander, and Expand unwraps the item abstraction to its UnderlyingWrapper and passes timeout
 * and expandLists through unchanged.
 */
using System;
using Obrabex.Sdx.Office.Outlook.Internal;

namespace Obrabex.Sdx.Office.Outlook.Send.Abstractions
{
    sealed class RecipientExpanderAbstraction : IRecipientExpanderAbstraction
    {
        private readonly RecipientExpander _recipientExpander;

        public RecipientExpanderAbstraction()
        {
            _recipientExpander = new RecipientExpander();
        }

        public RecipientResult Expand(ISdxItemWrapperAbstraction wrapperAbstraction,
            TimeSpan? timeout = null, bool expandLists = true)
        {
            return _recipientExpander.Expand(wrapperAbstraction.UnderlyingWrapper, timeout, expandLists);
        }
    }
}
