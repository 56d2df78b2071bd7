/*
 * Factory contract for completion states, one method per outcome. AttachmentDisposed yields a
 * discard state, so its result counts as a successful finish.
 */
using Obrabex.Libraries.SwitchPackager.Exception;

namespace Obrabex.Libraries.SwitchPackager.Completors.States
{
    public interface IOperationCompleteFinisher
    {
        OperationCompletionStateUserCancelled UserCancelled(string name, string reason);

        OperationCompletionStateSuccess Success(string name);

        OperationCompletionStateException Exception(string name, PipelineOperationException reason);

        OperationCompletionStateDiscard Discard(string name);

        OperationCompletionStateDiscard AttachmentDisposed(string name);
    }
}
