using Obrabex.Libraries.SwitchPackager.Pipelines.Context;
using Obrabex.Libraries.SwitchPackager.Pipelines.Senders;
using Optional;
using System.Collections.Generic;

namespace Obrabex.Libraries.SwitchPackager.Pipelines
{
    /// <summary>
    /// Obrabex Sdx- Pipeline Operation Executor
    /// </summary>
    public interface IPipelineOperationExecutor
    {
        /// <summary>
        /// Runs the pipeline operation.
        /// </summary>
        /// <returns>SuccessResult or CancelResult</returns>
        Option<SuccessResult, CancelResult> RunPipelineOperation();

        /// <summary>
        /// Withes the configured context.
        /// </summary>
        /// <param name="mailComposeContext">The mail compose context.</param>
        void WithConfiguredContext(IMailComposeContext mailComposeContext);

        /// <summary>
        /// Enriches the context.
        /// </summary>
        /// <param name="enrichers">The enrichers.</param>
        bool EnrichContext(IList<IPipelineEnricher> enrichers);

        /// <summary>
        /// Enriches the context.
        /// </summary>
        void EnrichContext<T>(T enrichWith);
    }
}
