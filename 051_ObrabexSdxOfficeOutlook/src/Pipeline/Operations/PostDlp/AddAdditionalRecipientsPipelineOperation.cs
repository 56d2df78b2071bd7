/*
 * Copies the extra recipient addresses listed in the active DemInfo onto the package, one
 * AddRecipient call per address.
 */
using Obrabex.Libraries.SwitchPackager.Pipelines;
using Obrabex.Sdx.Office.Outlook.DataContracts;
using Obrabex.Sdx.PackageProcessor;

// ReSharper disable InconsistentNaming

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Operations.PostDlp
{
    internal class AddAdditionalRecipientsPipelineOperation : PipelineOperation
    {
        public override void Process(IPipelineContext pipelineContext)
        {
            var demInfo = pipelineContext.Resolve<DemInfo>();
            var packageInfo = pipelineContext.Resolve<PackageInfo>();

            // A null AddRecipients list is replaced by an empty array, so nothing is added and
            // nothing throws.
            foreach (var recipient in demInfo.ActiveDemInfo.AddRecipients ?? new string[] { })
            {
                packageInfo.AddRecipient(recipient);
            }
        }

        public override string Name => "AddAdditionalRecipientsPipelineOperation";
    }
}
