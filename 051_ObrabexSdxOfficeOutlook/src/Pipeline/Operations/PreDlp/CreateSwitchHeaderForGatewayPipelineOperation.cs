/*
 * Builds the structured switch header for the gateway and writes it onto the mail, under the
 * header name taken from the email send settings. The header carries the user's UPN, the add-in
 * version, the wrapper's classification label and its not-before and not-after times. The same
 * header string is also recorded on the analytics session entry for the item. Processed is
 * virtual, so a subclass decides that field. Any failure ends the pipeline with an exception
 * result.
 */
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
using Obrabex.Sdx.Office.Outlook.Internal;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Operations.PreDlp
{
    internal class CreateSwitchHeaderForGatewayPipelineOperation : PipelineOperation
    {
        private readonly IRequireUserAccountInfo _userAccountInfo;
        private readonly IEmailSendSettings _emailSendSettings;

        public CreateSwitchHeaderForGatewayPipelineOperation(IRequireUserAccountInfo userAccountInfo, IEmailSendSettings emailSendSettings)
        {
            _userAccountInfo = userAccountInfo;
            _emailSendSettings = emailSendSettings;
        }

        public override void Process(IPipelineContext pipelineContext)
        {
            var wrapper = pipelineContext.WrapperFromContext(Name);

            try
            {
                // The cast to StructuredHeader turns the configured builder into the header whose
                // HeaderString is written below.
                var header = (StructuredHeader) StructuredHeaderBuilder.Create()
                    .WithUpn(_userAccountInfo.UserAccountInfo.UserPrincipalName)
                    .WithVersion(Utilities.GetAddinVersion())
                    .WithLabelId(wrapper.ClassificationId)
                    .WithProcessed(Processed(pipelineContext))
                    .WithNotBeforeUtc(wrapper.NotBeforeUtc)
                    .WithNotAfterUtc(wrapper.NotAfterUtc);

                // The header name is read from settings rather than fixed in code.
                wrapper.SetHeader(_emailSendSettings.XSwitchHeader, header.HeaderString());

                // Analytics receives the same string that was set on the mail.
                AnalyticsContext.SessionEntry(wrapper.UnderlyingWrapper.Item)
                    .SetSwitchHeader(header.HeaderString());
            }
            catch (Exception e)
            {
                // A failure in the analytics call happens after SetHeader, so the header stays on
                // the wrapper even though the pipeline ends with an exception result.
                pipelineContext.Finisher.Exception(Name,
                    new PipelineOperationException(Name, "Unable to create switch header for gateway", e)).OperationComplete();
            }
        }

        /// <summary>Processed flag written to the header: 0 for the gateway.</summary>
        protected virtual int Processed(IPipelineContext pipelineContext) => 0;

        public override string Name => "CreateSwitchHeaderForGatewayPipelineOperation";
    }
}
