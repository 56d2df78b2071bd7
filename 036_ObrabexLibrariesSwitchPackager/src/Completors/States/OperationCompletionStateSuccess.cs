/*
 * Completion state for a successful operation, code 0. Its constructor is public because
 * OperationCompletion.Start builds the default state with it directly.
 */
namespace Obrabex.Libraries.SwitchPackager.Completors.States
{
    public sealed class OperationCompletionStateSuccess : OperationCompletionState
    {
        public OperationCompletionStateSuccess(string operationName)
        {
            OperationName = operationName;
        }

        public static OperationCompletionStateSuccess Create(string name) => new OperationCompletionStateSuccess(name);

        public override int Code => CompletionStateSuccess;
        public override string OperationName { get; }
    }
}
