using System;
using Obrabex.Libraries.SwitchPackager.Pipelines;
using Obrabex.Sdx.Office.Outlook.Send.Abstractions;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Operations.Extensions
{
    internal static class PipelineContextExtensions
    {
        /// <summary>The item wrapper the pipeline runs on; an operation that runs without one is a fault of the caller.</summary>
        public static ISdxItemWrapperAbstraction WrapperFromContext(this IPipelineContext pipelineContext, string operationName)
        {
            return pipelineContext.PipelineMailItem as ISdxItemWrapperAbstraction
                ?? throw new InvalidOperationException($"{operationName}: the pipeline context holds no item wrapper.");
        }
    }
}
