/*
 * Shows the confirm-send prompt and ends the pipeline as user-cancelled when the prompt returns
 * false. Recipients whose SMTP address passes the policy's send-domain white list are left out of
 * the prompt. Only attachments flagged for the dialog are listed. The confirm data, which reads
 * the wrapper's subject and attachments, is built inside RunOnMainThread. The prompt is shown
 * after that call returns.
 */
using System;
using System.Linq;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Models;
using Obrabex.Libraries.SwitchPackager.Completors.States;
using Obrabex.Libraries.SwitchPackager.Exception;
using Obrabex.Libraries.SwitchPackager.Pipelines;
using Obrabex.Sdx.Office.Outlook.DataContracts;
using Obrabex.Sdx.Office.Outlook.Dialogs;
using Obrabex.Sdx.Office.Outlook.Internal.Interfaces;
using Obrabex.Sdx.Office.Outlook.Pipeline.Operations.Extensions;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Messages;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Operations.PreDlp
{
    internal sealed class ConfirmSendOperation : PipelineOperation
    {
        private readonly IDialogMessageCoordinator _dialogMessageCoordinator;
        private readonly IPolicyProvider _policyProvider;
        private readonly IMarshalObject _marshalObject;

        public ConfirmSendOperation(
            IDialogMessageCoordinator dialogMessageCoordinator,
            IPolicyProvider policyProvider,
            IMarshalObject marshalObject)
        {
            _dialogMessageCoordinator = dialogMessageCoordinator;
            _policyProvider = policyProvider;
            _marshalObject = marshalObject;
        }

        public override void Process(IPipelineContext pipelineContext)
        {
            // The array is assigned inside the lambda below, so it is declared outside it.
            Confirm[] confirms = null;
            var wrapper = pipelineContext.WrapperFromContext(Name);
            var recipients = pipelineContext.Resolve<ComposeChangeMessage>().Recipients;
            try
            {
                // The white list is a semicolon-separated string; "a.com;b.com" becomes ["a.com",
                // "b.com"]. A null setting leaves whiteList null, and that null is passed to
                // IsWhitelisted.
                var whiteList = this._policyProvider.GetConfirmSendPolicy().SendDomainWhiteList
                    ?.Split(new[] { ';' });
                this._marshalObject.RunOnMainThread(() =>
                {
                    // When the attachments view model or its list is null, WithAttachments
                    // receives null.
                    confirms =
                        (Confirm[]) ConfirmBuilder.Create()
                            .WithSubject(wrapper.Subject)
                            .WithRecipients(
                                recipients.Where(x => !Dialogs.Extensions.IsWhitelisted(whiteList, x.Smtp))
                                    .Select(x => x.ToString()))
                            .WithAttachments(wrapper.AttachmentsViewModel?.Attachments
                                ?.Where(x => x.ShowInConfirmSendDialog)
                                .Select(x => x.DisplayName));
                });

                // This relies on RunOnMainThread having run the lambda by the time it returns. If
                // it had not, confirms would still be null here. The policy is fetched again
                // rather than reused from above.
                if (!_dialogMessageCoordinator.ShowSendValidationPrompt(confirms,
                        _policyProvider.GetConfirmSendPolicy().ConfirmSendMessage))
                {
                    pipelineContext.Finisher.UserCancelled(Name, "User cancelled")
                        .OperationComplete();
                }
            }
            catch (Exception e)
            {
                // Any failure, from the policy lookup, the builder or the dialog, ends the
                // pipeline with an exception result.
                pipelineContext.Finisher.Exception(Name,
                    new PipelineOperationException(Name,
                        "Unable to display confirm send prompt", e)).OperationComplete();
            }
        }

        public override string Name => "ConfirmSendOperation";
    }
}
