using System.Collections.Generic;

namespace Obrabex.Libraries.SwitchPackager.Pipelines
{
    public sealed class SupportedOperation : ISupportedOperation
    {
        /// <summary>
        /// Operations are kept in the order they were added.
        /// </summary>
        public IList<IPipelineOperation> SupportedOperations { get; } = new List<IPipelineOperation>();

        public ISupportedOperation WithOperation(IPipelineOperation pipelineOperation)
        {
            SupportedOperations.Add(pipelineOperation);
            return this;
        }
    }
}
