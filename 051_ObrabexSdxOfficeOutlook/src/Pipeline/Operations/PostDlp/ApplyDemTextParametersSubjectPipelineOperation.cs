/*
 * Copies the subject held in the DemTextParameters from the pipeline context onto the mail
 * wrapper. An earlier operation must have added both the wrapper and those parameters to the
 * context.
 */
using Obrabex.Libraries.SwitchPackager.Completors.States;
using Obrabex.Libraries.SwitchPackager.Exception;
using Obrabex.Libraries.SwitchPackager.Pipelines;
using Obrabex.Sdx.Office.Outlook.Pipeline.Operations.Extensions;
using Obrabex.Sdx.PackageProcessor;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Operations.PostDlp
{
    internal sealed class ApplyDemTextParametersSubjectPipelineOperation : PipelineOperation
    {
        public override void Process(IPipelineContext pipelineContext)
        {
            var wrapper = pipelineContext.WrapperFromContext(Name);
            var demTextParameters = pipelineContext.Resolve<DemTextParameters>();

            // Replaces whatever subject the wrapper held before.
            wrapper.Subject = demTextParameters.Subject;
        }

        public override string Name => "ApplyDemTextParametersSubjectPipelineOperation";
    }
}
