/*
 * Abstract base for pipelines that keeps the executor it is given and a list of enrichers.
 * WithEnricher appends enrichers in call order and returns the same instance, so calls can be
 * chained.
 */
using System.Collections.Generic;

namespace Obrabex.Libraries.SwitchPackager.Pipelines
{
    public abstract class PackagerPipeline : IPipeline
    {
        protected readonly IList<IPipelineEnricher> Enrichers = new List<IPipelineEnricher>();
        protected readonly IPipelineOperationExecutor Executor;

        public PackagerPipeline(IPipelineOperationExecutor pipelineOperationExecutor)
        {
            Executor = pipelineOperationExecutor;
        }

        public IPipeline WithEnricher(IPipelineEnricher enricher)
        {
            Enrichers.Add(enricher);
            return this;
        }
    }

}
