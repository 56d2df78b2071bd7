using System.Collections.Generic;

namespace Obrabex.Libraries.SwitchPackager.Pipelines
{
    /// <summary>
    /// Obrabex Sdx- Supported Operation
    /// </summary>
    public interface ISupportedOperation
    {
        /// <summary>
        /// Withes the operation.
        /// </summary>
        /// <param name="pipelineOperation">The pipeline operation.</param>
        /// <returns></returns>
        ISupportedOperation WithOperation(IPipelineOperation pipelineOperation);
        
        /// <summary>
        /// Gets the supported operations.
        /// </summary>
        /// <value>
        /// The supported operations.
        /// </value>
        IList<IPipelineOperation> SupportedOperations { get; }
    }
}
