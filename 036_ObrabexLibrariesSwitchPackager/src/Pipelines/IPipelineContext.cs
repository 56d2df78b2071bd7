using Obrabex.Common.Diagnostics;
using Obrabex.Libraries.Core.Functional;
using Obrabex.Libraries.SwitchPackager.Completors.States;
using Obrabex.Libraries.SwitchPackager.Diagnostics;
using Obrabex.Libraries.SwitchPackager.Pipelines.Context;

namespace Obrabex.Libraries.SwitchPackager.Pipelines
{
    /// <summary>
    /// Pipeline Context Interface.
    /// This should function as a shared pile, which consumers can place objects on and from
    /// </summary>
    public interface IPipelineContext
    {
        /// <summary>
        /// Adds to stack.
        /// </summary>
        /// <param name="item">The item.</param>
        void Add(object item);

        /// <summary>
        /// Resolves from stack.
        /// </summary>
        /// <typeparam name="T"> Type to resolve as</typeparam>
        /// <returns>Type to resolve as</returns>
        T Resolve<T>() where T : class;

        /// <summary>
        /// Resolves from stack, does not throw an exception if no item
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        Maybe<T> ResolveOptional<T>() where T : class;

        /// <summary>
        /// Gets the trace source.
        /// </summary>
        /// <value>
        /// The trace source.
        /// </value>
        ITraceSource<SwitchPackagerTraceCodes> TraceSource { get; }

        /// <summary>
        /// Gets the mail item.
        /// </summary>
        /// <value>
        /// The mail item.
        /// </value>
        IPipelineMailItem PipelineMailItem { get; }

        /// <summary>
        /// Gets the mail composition container.
        /// </summary>
        /// <value>
        /// The mail composition container.
        /// </value>
        IMailCompositionContainer MailCompositionContainer { get; }

        /// <summary>
        /// Gets the finisher.
        /// </summary>
        IOperationCompleteFinisher Finisher { get; }
    }
}
