/*
 * Completion state for a discarded operation, code 300. The private constructor means instances
 * come only from Create.
 */
namespace Obrabex.Libraries.SwitchPackager.Completors.States
{
    public class OperationCompletionStateDiscard : OperationCompletionState
    {
        private OperationCompletionStateDiscard(string operationName)
        {
            OperationName = operationName;
        }

        public static OperationCompletionStateDiscard Create(string operationName) => new OperationCompletionStateDiscard(operationName);

        public override int Code => CompletionDiscarded;
        public override string OperationName { get; }
    }
}
