/*
 * Completion state for a cancelled operation, code 100, carrying the caller's reason text
 * alongside the name. The private constructor means instances come only from Create.
 */
namespace Obrabex.Libraries.SwitchPackager.Completors.States
{
    public sealed class OperationCompletionStateUserCancelled : OperationCompletionState
    {
        private OperationCompletionStateUserCancelled(string operationName, string reason)
        {
            Reason = reason;
            OperationName = operationName;
        }

        public static OperationCompletionStateUserCancelled Create(string operationName, string reason) => new OperationCompletionStateUserCancelled(operationName, reason);

        public string Reason { get; }

        public override int Code => CompletionUserCancelled;
        public override string OperationName { get; }
    }
}
