/*
 * Builds the DemText from the package info, the injected policy's DemPolicy and the user's account
 * info. It adds the result to the pipeline context so later operations can resolve it.
 */
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Libraries.SwitchPackager.Pipelines;
using Obrabex.Sdx.PackageProcessor;

// ReSharper disable InconsistentNaming

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Operations.PostDlp
{
    internal class CreateDemTextPipelineOperation : PipelineOperation
    {
        private readonly IRequireUserAccountInfo _accountInfo;
        private readonly IRequirePolicyInformation _demPolicy;

        public CreateDemTextPipelineOperation(IRequireUserAccountInfo accountInfo, IRequirePolicyInformation demPolicy)
        {
            _accountInfo = accountInfo;
            _demPolicy = demPolicy;
        }

        public override void Process(IPipelineContext pipelineContext)
        {
            var packageInfo = pipelineContext.Resolve<IPackageInfo>();
            // The policy and the account info are read from the injected providers each time
            // Process runs, not captured at construction.
            var demText = DemText.GetDemText(packageInfo, _demPolicy.DemPolicy, _accountInfo.UserAccountInfo);
            pipelineContext.Add(demText);
        }

        public override string Name => "CreateDemTextPipelineOperation";
    }
}
