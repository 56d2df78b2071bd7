/*
 * Builds completion states and writes one trace entry for each. Every method first traces its own
 * code with the operation name, plus the reason where one is given, and then returns a new state
 * from that state type's Create. The returned state is not recorded anywhere. A caller must call
 * OperationComplete() on it for the running OperationCompletion to pick it up. Both Discard and
 * AttachmentDisposed produce the same state type and differ only in the trace code they emit.
 */
using Obrabex.Common.Diagnostics;
using Obrabex.Libraries.Diagnostics.Logging;
using Obrabex.Libraries.SwitchPackager.Diagnostics;
using Obrabex.Libraries.SwitchPackager.Exception;

namespace Obrabex.Libraries.SwitchPackager.Completors.States
{
    internal class OperationCompleteFinisher(ITraceSource<SwitchPackagerTraceCodes> tracer) : IOperationCompleteFinisher
    {
        private readonly ITraceSource<SwitchPackagerTraceCodes> _tracer = tracer;

        public OperationCompletionStateUserCancelled UserCancelled(string name, string reason)
        {
            _tracer.Trace(SwitchPackagerTraceCodes.UserCancelledOperation, name, reason);
            return OperationCompletionStateUserCancelled.Create(name, reason);
        }

        public OperationCompletionStateSuccess Success(string name)
        {
            _tracer.Trace(SwitchPackagerTraceCodes.OperationComplete, name);
            return OperationCompletionStateSuccess.Create(name);
        }

        public OperationCompletionStateException Exception(string name, PipelineOperationException reason)
        {
            _tracer.Trace(SwitchPackagerTraceCodes.OperationException, name, reason);
            return OperationCompletionStateException.Create(name, reason);
        }

        public OperationCompletionStateDiscard Discard(string name)
        {
            _tracer.Trace(SwitchPackagerTraceCodes.OperationDiscard, name);
            return OperationCompletionStateDiscard.Create(name);
        }

        /// <summary>
        /// Traces AttachmentDisposed rather than OperationDiscard, but the state it returns is
        /// identical to Discard's.
        /// </summary>
        public OperationCompletionStateDiscard AttachmentDisposed(string name)
        {
            _tracer.Trace(SwitchPackagerTraceCodes.AttachmentDisposed, name);
            return OperationCompletionStateDiscard.Create(name);
        }
    }
}
