/*
 * Makes sure the package's recipient list holds the message's expanded recipients plus the active
 * DemInfo's extra addresses. Server-side ExpansionResults from the context are used only when at
 * least one expansion succeeded and none failed. Otherwise the item's recipients are expanded
 * locally with the configured timeout. Each candidate is added only when no matching entry is
 * already present, and any exception is traced and sent to the finisher.
 */
using System;
using System.Linq;
using Obrabex.Libraries.Configuration.PolicySettings;
using Obrabex.Libraries.SwitchPackager.Completors.States;
using Obrabex.Libraries.SwitchPackager.Diagnostics;
using Obrabex.Libraries.SwitchPackager.Exception;
using Obrabex.Libraries.SwitchPackager.Pipelines;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.ClientServer.CSLib.Rbp;
using Obrabex.Sdx.Office.Outlook.DataContracts;
using Obrabex.Sdx.Office.Outlook.Internal;
using Obrabex.Sdx.Office.Outlook.Pipeline.Operations.Extensions;
using Obrabex.Sdx.Office.Outlook.Send.Abstractions;
using Obrabex.Sdx.PackageProcessor;
using RbpRecipient = Obrabex.Sdx.Rbp.Client.Models.Recipient;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Operations.PostDlp
{
    internal sealed class ForceRecipientExpansionPipelineOperation : PipelineOperation
    {
        private readonly IExpansionSettings _expansionSettings;
        private readonly IRecipientExpanderAbstraction _recipientExpanderAbstraction;

        public ForceRecipientExpansionPipelineOperation(IExpansionSettings expansionSettings,
            IRecipientExpanderAbstraction recipientExpanderAbstraction)
        {
            _expansionSettings = expansionSettings;
            _recipientExpanderAbstraction = recipientExpanderAbstraction;
        }

        public override string Name => "ForceRecipientExpansionPipelineOperation";

        public override void Process(IPipelineContext pipelineContext)
        {
            try
            {
                // The results are optional, so their absence is not an error; MatchSome runs its
                // lambda only when results exist.
                var optionalExpansionResults = pipelineContext.ResolveOptional<ExpansionResults>();
                var packageInfo = pipelineContext.Resolve<IPackageInfo>();
                var demInfo = pipelineContext.Resolve<DemInfo>();

                pipelineContext.TraceSource.Trace(SwitchPackagerTraceCodes.ForcingRecipientExpansionStart,
                    packageInfo?.Properties?.RecipientList?.Length ?? -1);

                var recipientInfos = Array.Empty<RecipientInfo>();
                optionalExpansionResults.MatchSome(expansionResults =>
                {
                    pipelineContext.TraceSource.Trace(SwitchPackagerTraceCodes.RbpExpansionStats,
                        expansionResults.SuccessCount, expansionResults.FailedCount, expansionResults.StaleCount);

                    // With 5 successes and 0 failures the server results are used. With 5
                    // successes and 1 failure, or with 0 successes, the array stays empty and
                    // local expansion runs. The stale count is only traced.
                    if (expansionResults.SuccessCount > 0 && expansionResults.FailedCount == 0)
                    {
                        pipelineContext.TraceSource.Trace(SwitchPackagerTraceCodes.RbpExpansionUsed);
                        recipientInfos = expansionResults.ExpandedRecipients.Select(ConvertRbpRecipientToRecipientInfo).ToArray();
                    }
                });

                // This is also reached when accepted results expand to zero recipients, so an
                // empty server expansion still falls back to local expansion.
                if (!recipientInfos.Any())
                {
                    recipientInfos = PerformLocalRecipientExpansion(pipelineContext);
                }

                foreach (var recipient in recipientInfos)
                {
                    AddRecipientIfNotPresent(recipient, packageInfo);
                }

                // Extra addresses are added after the expanded recipients and matched by filter
                // only, so an address already added by expansion is not duplicated.
                foreach (var recipient in demInfo.ActiveDemInfo.AddRecipients ?? new string[] { })
                {
                    AddRecipientIfNotPresent(recipient, packageInfo);
                }

                pipelineContext.TraceSource.Trace(SwitchPackagerTraceCodes.ForcingRecipientExpansionEnd,
                    packageInfo.Properties.RecipientList.Length);
            }
            catch (Exception e)
            {
                pipelineContext.TraceSource.Trace(SwitchPackagerTraceCodes.ForcingRecipientExpansionFailure, e);
                pipelineContext.Finisher.Exception(Name, new PipelineOperationException(Name, "Unable to force recipient expansion", e))
                    .OperationComplete();
            }
        }

        private RecipientInfo ConvertRbpRecipientToRecipientInfo(RbpRecipient rbpRecipient)
        {
            return new RecipientInfo(rbpRecipient.Email, rbpRecipient.Display);
        }

        private RecipientInfo[] PerformLocalRecipientExpansion(IPipelineContext pipelineContext)
        {
            pipelineContext.TraceSource.Trace(SwitchPackagerTraceCodes.UsingLocalRecipientExpansion);

            var sdxItemWrapper = pipelineContext.WrapperFromContext(Name);

            // The nested expansion result is flattened into one sequence, and each entry is
            // converted to a RecipientInfo.
            return _recipientExpanderAbstraction.Expand(sdxItemWrapper, _expansionSettings.ExpansionTimeout(), true).Recipients
                .Flatten()
                .Select(x => x.ToRecipientInfo())
                .ToArray();
        }

        /// <summary>
        /// A recipient counts as present when an existing entry has both the same display name and
        /// the same filter. A null list finds no match, so the recipient is added.
        /// </summary>
        private void AddRecipientIfNotPresent(RecipientInfo recipient, IPackageInfo packageInfo)
        {
            if (packageInfo.Properties.RecipientList?.FirstOrDefault(x =>
                    x.DisplayName == recipient.DisplayName && x.Filter == recipient.Filter) ==
                null)
            {
                packageInfo.AddRecipient(recipient);
            }
        }

        /// <summary>
        /// For a plain string only Filter is compared, so any existing entry whose filter equals
        /// the string blocks the add, whatever its display name.
        /// </summary>
        private void AddRecipientIfNotPresent(string recipient, IPackageInfo packageInfo)
        {
            if (packageInfo.Properties.RecipientList?.FirstOrDefault(x => x.Filter == recipient) == null)
            {
                packageInfo.AddRecipient(recipient);
            }
        }
    }
}
