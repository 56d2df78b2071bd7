/*
 * The shared state that pipeline operations work from. Fixed services (mail item, composition
 * container, finisher and trace) come through the constructor, and any other object is appended
 * with Add and later looked up by type. Resolve requires a match and throws without one, while
 * ResolveOptional returns a Maybe that callers can test.
 */
using Obrabex.Common.Diagnostics;
using Obrabex.Libraries.Core.Functional;
using Obrabex.Libraries.SwitchPackager.Completors.States;
using Obrabex.Libraries.SwitchPackager.Diagnostics;
using Obrabex.Libraries.SwitchPackager.Exception;
using Obrabex.Libraries.SwitchPackager.Pipelines.Context;
using System.Collections.Generic;
using System.Linq;

namespace Obrabex.Libraries.SwitchPackager.Pipelines
{
    public sealed class PipelineContext : IPipelineContext
    {
        private readonly IList<object> _pipelineContext = new List<object>();

        public PipelineContext(ITraceSource<SwitchPackagerTraceCodes> trace, IOperationCompleteFinisher finisher, IPipelineMailItem mail, IMailCompositionContainer mailCompositionContainer)
        {
            PipelineMailItem = mail;
            MailCompositionContainer = mailCompositionContainer;
            Finisher = finisher;
            TraceSource = trace;
        }

        public IPipelineMailItem PipelineMailItem { get; }
        public IMailCompositionContainer MailCompositionContainer { get; }
        public IOperationCompleteFinisher Finisher { get; }
        public ITraceSource<SwitchPackagerTraceCodes> TraceSource { get; }

        public void Add(object item) {
            _pipelineContext.Add(item);
        }

        public T Resolve<T>() where T : class
        {
            // When nothing of type T has been added, this throws a PipelineContextException that
            // names the requested type.
            return ResolveOptional<T>().Map(resolved => resolved, () => throw new PipelineContextException(typeof(T), $"Unable to resolve request of type {typeof(T)}"));
        }

        public Maybe<T> ResolveOptional<T>() where T : class
        {
            // OfType also matches subclasses and interface implementers, and it skips null items.
            // LastOrDefault picks the most recently added match, so a later Add of the same type
            // shadows an earlier one.
            var item = _pipelineContext.OfType<T>().LastOrDefault();
            return item != null
                ? Maybe<T>.Some(item)
                : Maybe<T>.None();
        }
    }
}
