/*
 * Read-only outcome of one operation as returned by OperationCompletion.Done: elapsed time plus
 * the final state.
 */
using Obrabex.Libraries.SwitchPackager.Completors.States;

namespace Obrabex.Libraries.SwitchPackager.Completors
{
    public class OperationProcessResult
    {
        internal OperationProcessResult(long elapsedMilliseconds, OperationCompletionState completion)
        {
            ElapsedMilliseconds = elapsedMilliseconds;
            CompletionState = completion;
        }

        public long ElapsedMilliseconds { get; }
       
        public OperationCompletionState CompletionState { get; }

        /// <summary>
        /// Discarded counts as success here, so codes 0 and 300 give true while 100 (user
        /// cancelled) and 200 (exception) give false.
        /// </summary>
        public bool FinishedSuccessfully => CompletionState.Code == OperationCompletionState.CompletionStateSuccess 
            || CompletionState.Code == OperationCompletionState.CompletionDiscarded;

    }
}
