/*
 * Completion state for an operation that failed with a pipeline exception, code 200. Instances
 * come only from Create.
 */
using Obrabex.Libraries.SwitchPackager.Exception;

namespace Obrabex.Libraries.SwitchPackager.Completors.States
{
    public sealed class OperationCompletionStateException : OperationCompletionState
    {
        private OperationCompletionStateException(string operationName, PipelineOperationException reason)
        {
            // Reason is copied from reason.Message here, so a null reason throws at construction.
            // Reassigning Exception later leaves Reason unchanged.
            Reason = reason.Message;
            Exception = reason;
            OperationName = operationName;
        }

        public static OperationCompletionStateException Create(string operationName, PipelineOperationException reason) => new OperationCompletionStateException(operationName, reason);

        public string Reason { get; }
        
        public PipelineOperationException Exception { get; set; }

        public override int Code => CompletionException;
        public override string OperationName { get; }
    }
}
