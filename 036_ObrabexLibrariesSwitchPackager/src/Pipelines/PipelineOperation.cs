/*
 * Base for a named pipeline step. ExecuteOperation starts an OperationCompletion for Name, runs
 * the subclass's Process against the shared context, and returns what Done yields. Subclasses can
 * reach Completion while Process runs.
 */
using System.Collections.Generic;
using System.Linq;
using Obrabex.Libraries.SwitchPackager.Completors;
using Obrabex.Libraries.SwitchPackager.Pipelines.Validators;

namespace Obrabex.Libraries.SwitchPackager.Pipelines
{
    public abstract class PipelineOperation : IPipelineOperation
    {
        public IList<IPipelineValidator> Validators { get; set; } = new List<IPipelineValidator>();

        public abstract string Name { get; }

        public abstract void Process(IPipelineContext pipelineContext);

        protected virtual OperationCompletion Completion { get; set; }

        public OperationProcessResult ExecuteOperation(IPipelineContext pipelineContext)
        {
            Completion = OperationCompletion.Start(Name);
            Process(pipelineContext);
            return Completion.Done();
        }

        public bool ExecuteValidators(IPipelineContext pipelineContext)
        {
            // All stops at the first false, so later validators are not run. An empty validator
            // list yields true, and the operation then always executes.
            return Validators.Select(validator => validator.Validate(pipelineContext)).All(validated => validated);
        }
    }
}
