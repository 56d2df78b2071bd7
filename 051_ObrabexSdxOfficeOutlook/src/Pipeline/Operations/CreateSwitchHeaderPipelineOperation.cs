using Obrabex.Libraries.Configuration.PolicySettings;
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Libraries.SwitchPackager.Abstractions;
using Obrabex.Libraries.SwitchPackager.Completors.States;
using Obrabex.Libraries.SwitchPackager.Exception;
using Obrabex.Libraries.SwitchPackager.Pipelines;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.Mail.Headers;
using Obrabex.Sdx.Office.Outlook.Analytic.Context;
using Obrabex.Sdx.Office.Outlook.Pipeline.Operations.Extensions;
using Obrabex.Sdx.Office.Outlook.SecureMail.Dem.Builders;
using System;
using Obrabex.Sdx.Office.Outlook.Pipeline.Operations.ContextPart;
using Obrabex.Sdx.Office.Outlook.Internal;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Operations
{
    /// <summary>
    /// Writes the structured switch header: UPN, add-in version, classification label, the processed
    /// flag set earlier by ClientProcessed/GatewayProcessedPipelineOperation, and the validity window.
    /// </summary>
    internal class CreateSwitchHeaderPipelineOperation : PipelineOperation
    {
        private readonly IRequireUserAccountInfo _userAccountInfo;
        private readonly IEmailSendSettings _emailSendSettings;

        public CreateSwitchHeaderPipelineOperation(IRequireUserAccountInfo userAccountInfo, IEmailSendSettings emailSendSettings)
        {
            _userAccountInfo = userAccountInfo;
            _emailSendSettings = emailSendSettings;
        }

        public override void Process(IPipelineContext pipelineContext)
        {
            var wrapper = pipelineContext.WrapperFromContext(Name);

            try
            {
                var header = (StructuredHeader) StructuredHeaderBuilder.Create()
                    .WithUpn(_userAccountInfo.UserAccountInfo.UserPrincipalName)
                    .WithVersion(Utilities.GetAddinVersion())
                    .WithLabelId(wrapper.ClassificationId)
                    .WithProcessed(pipelineContext.Resolve<GatewayProcessedInfo>().Processed)
                    .WithNotBeforeUtc(wrapper.NotBeforeUtc)
                    .WithNotAfterUtc(wrapper.NotAfterUtc);

                // The same header string is recorded in the analytics session entry so the logged
                // value matches what was set on the item.
                wrapper.SetHeader(_emailSendSettings.XSwitchHeader, header.HeaderString());

                AnalyticsContext.SessionEntry(wrapper.UnderlyingWrapper.Item)
                    .SetSwitchHeader(header.HeaderString());
            }
            catch (Exception e)
            {
                // Failure ends the pipeline, so a message is never sent on without the header.
                pipelineContext.Finisher.Exception(Name,
                    new PipelineOperationException(Name, "Unable to create switch header", e)).OperationComplete();
            }
        }

        public override string Name => "CreateSwitchHeaderPipelineOperation";
    }
}
