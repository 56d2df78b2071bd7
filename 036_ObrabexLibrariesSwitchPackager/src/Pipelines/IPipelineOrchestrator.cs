using Obrabex.Libraries.SwitchPackager.Abstractions;
using Optional;

namespace Obrabex.Libraries.SwitchPackager.Pipelines
{
    /// <summary>
    /// Pipeline Orchestrator
    /// </summary>
    public interface IPipelineOrchestrator
    {
        /// <summary>
        /// Starts the specified pack package job.
        /// </summary>
        /// <param name="dataProvider"></param>
        /// <param name="pipelineResultBuilder"></param>
        /// <returns>Fluently configure a package creation job</returns>
        IPipelineOrchestrator Start(IProvidePipelineData dataProvider, PipelineResultBuilder pipelineResultBuilder);

        /// <summary>
        /// Nexts the operation.
        /// </summary>
        /// <returns></returns>
        Option<IPipelineOperation, OrchestrationCompletion> NextOperation();
    }
}
