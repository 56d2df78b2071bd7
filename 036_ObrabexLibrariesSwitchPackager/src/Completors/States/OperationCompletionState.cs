/*
 * Base for the four completion states, each of which returns one fixed Code.
 * OperationProcessResult compares those codes against the constants here to decide whether an
 * operation finished successfully.
 */
namespace Obrabex.Libraries.SwitchPackager.Completors.States
{
    public abstract class OperationCompletionState
    {
        public const int CompletionStateSuccess = 0;
        public const int CompletionUserCancelled = 100;
        public const int CompletionException = 200;
        public const int CompletionDiscarded = 300;

        public abstract int Code { get; }
        public abstract string OperationName { get; }

        /// <summary>Records this state on the operation running on this thread.</summary>
        public void OperationComplete() => OperationCompletion.CompleteCurrent(this);
    }
}
