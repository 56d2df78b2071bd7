/*
 * Pipeline step that runs DLP processing for an outgoing mail and records its results in the
 * pipeline context. Process resolves the mail change, MIME header and expansion wrapper, builds an
 * RBP context and DEM selection parameters, and hands them to the message coordinator. On a result
 * it adds the selection parameters, then the DEM info unless the user cancelled, then any
 * expansion results. Every exception ends the operation through the finisher, and a changed add-in
 * version switches the message to a restart prompt.
 */
using System;
using System.Linq;
using Obrabex.Libraries.Configuration.PolicySettings;
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Libraries.SwitchPackager.Completors.States;
using Obrabex.Libraries.SwitchPackager.Exception;
using Obrabex.Libraries.SwitchPackager.Pipelines;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Office.Outlook.Analytic.Context;
using Obrabex.Sdx.Office.Outlook.DataContracts;
using Obrabex.Sdx.Office.Outlook.DemExtensions;
using Obrabex.Sdx.Office.Outlook.Pipeline.Operations.ContextPart;
using Obrabex.Sdx.Office.Outlook.Pipeline.Operations.Extensions;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Builders;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.DLExpansion;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Messages;
using Obrabex.Sdx.Office.Outlook.SecureMail;
using Obrabex.Sdx.Office.Outlook.SecureMail.Dem;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners;
using Obrabex.Sdx.Office.Outlook.Send.Abstractions;
using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;
using Obrabex.Libraries.DemProcessor.Factories;
using Obrabex.Libraries.SwitchPackager.Extensions;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Operations.DlpOperations
{
    internal class PerformDlpPipelineOperation : PipelineOperation
    {
        private readonly IDlpMessageCoordinator _dlpMessageCoordinator;
        private readonly IRequirePolicyInformation _policyInformation;
        private readonly IDlpSettings _dlpSettings;
        private readonly IVersionChangedProvider _versionChangedProvider;
        /// <summary>
        /// This is instance state set by each Process call. It is read by
        /// ConfigureGetOriginalLocation, which runs as a callback while the selection parameters
        /// are built.
        /// </summary>
        private Sdx.Container.IContainer _container;

        public PerformDlpPipelineOperation(IDlpMessageCoordinator dlpMessageCoordinator, IRequirePolicyInformation policyInformation, IDlpSettings dlpSettings, IVersionChangedProvider versionChangedProvider)
        {
            _dlpMessageCoordinator = dlpMessageCoordinator;
            _policyInformation = policyInformation;
            _dlpSettings = dlpSettings;
            _versionChangedProvider = versionChangedProvider;
        }

        public override void Process(IPipelineContext pipelineContext)
        {
            var wrapper = pipelineContext.WrapperFromContext(this.Name);

            // This is assigned before DemSelectionParameters is called, because the callback
            // passed there looks nodes up in this container.
            _container = pipelineContext.MailCompositionContainer.Container;

            var mailItemChange = pipelineContext.Resolve<IMailItemChange>();

            // When the wrapper has no underlying wrapper, null is passed to SessionEntry.
            var journey = AnalyticsContext.SessionEntry(wrapper.UnderlyingWrapper?.Item);

            var mimeHeader = pipelineContext.Resolve<MimeHeader>();

            var expansionContextWrapper = pipelineContext.Resolve<IExpansionContextWrapper>();

            // Filled by the success branch of the Match below. The none branch throws, so the
            // later steps do not run without a result.
            DlpProcessingResult dlpProcessingResult = null;
            try
            {
                // Content is always required, while details are required only when the side panel
                // is visible.
                var emailRbpContext = EmailRbpContextBuilder.Create().WithSent(wrapper.IsSendPressed).WithContentRequired(true).WithDetailsRequired(wrapper.SidePanelVisible).WithForward(wrapper.IsForward).WithReply(wrapper.IsReply).Build();

                var demSelectionParameters = DemSelectionParameters(pipelineContext, wrapper);
                // MIME headers are assigned after the factory has built the parameters.
                demSelectionParameters.MimeHeaders = mimeHeader.Header;

                _dlpMessageCoordinator.DoDlpProcessing(new DlpProcessingParameters(mailItemChange, demSelectionParameters, journey, emailRbpContext, expansionContextWrapper))
                    .Match(some: result =>
                        {
                            dlpProcessingResult = result;
                            return result;
                        },
                        none: error => throw new PipelineOperationException(this.Name, error.Message, error));

                // The parameters are added before the DEM info is checked, so they stay in the
                // context even when the user cancels.
                pipelineContext.Add(demSelectionParameters);

                // On cancel the DEM info is not added and the operation completes as
                // user-cancelled, but the expansion step below still runs.
                dlpProcessingResult.DemInfo
                    .Match(
                        onSuccess: demInfo =>
                        {
                            journey.SetSwitchTags(demInfo.ActiveDemInfo?.Tags);
                            journey.SetSwitchKeyWords(demInfo.ActiveDemInfo?.Keywords);
                            pipelineContext.Add(demInfo);
                        },
                        onCancelled: () => this.Completion.OperationComplete(pipelineContext.Finisher.UserCancelled(this.Name, "User cancelled")));

                // Expansion results are added only when present.
                dlpProcessingResult.ExpansionResults
                    .MatchSome(expansionResults => pipelineContext.Add(expansionResults));

            }
            catch (PipelineOperationException e) when (_versionChangedProvider.HasVersionChanged())
            {
                // The exception filter picks this branch only when the version changed, wrapping
                // the exception with a restart message; otherwise the next catch reports it as is.
                Completion.OperationComplete(pipelineContext.Finisher.Exception(Name, new PipelineOperationException(
                    nameof(PerformDlpPipelineOperation),
                    "The Obrabex addin has changed, please restart Outlook",
                    e)));
            }
            catch (PipelineOperationException e)
            {
                Completion.OperationComplete(pipelineContext.Finisher.Exception(this.Name, e));
            }
            catch (Exception e)
            {
                // Any other exception is wrapped with a generic DLP failure message.
                Completion.OperationComplete(pipelineContext.Finisher.Exception(this.Name, new PipelineOperationException(this.Name, "Unable to perform dlp processing", e)));
            }
        }

        /// <summary>
        /// Does nothing unless the score calculator and file list both exist and a node with id 0
        /// is found; the value GetScore returns is discarded.
        /// </summary>
        private static void ClearCachedMessageBody(DEMSelectionParameters demSelectionParameters)
        {
            //clear out any body content in the tag cloud results
            if (demSelectionParameters?.ScoreCalculator != null && demSelectionParameters.FileList != null)
            {
                var messageFileNode = demSelectionParameters.FileList.GetNodes(true).FirstOrDefault(x => x.NodeId == 0);
                if (messageFileNode != null)
                {
                    demSelectionParameters.ScoreCalculator.GetScore(messageFileNode);
                }
            }
        }

        /// <summary>
        /// Builds the package properties model from the flattened recipients' SMTP addresses, the
        /// wrapper and the compose change's expansion state. It then has the policy-based factory
        /// create selection parameters with the container, a score calculator and the
        /// original-location callback.
        /// </summary>
        private DEMSelectionParameters DemSelectionParameters(IPipelineContext pipelineContext, ISdxItemWrapperAbstraction wrapper)
        {
            var flattenedRecipients = pipelineContext.Resolve<System.Collections.Generic.IEnumerable<Recipient>>();
            var composeChangeMessage = pipelineContext.Resolve<ComposeChangeMessage>();

            var packagePropertiesModelBuilder = new PackagePropertiesModelBuilder();

            try
            {
                var model = packagePropertiesModelBuilder.Create(flattenedRecipients.Select(x => x.Smtp), wrapper, composeChangeMessage.Content.ExpansionState);
                var parametersConfigurationFactory = new ParametersConfigurationFactory(_policyInformation);
                var demSelectionParameters = parametersConfigurationFactory.CreateDemSelectionParameters(model, pipelineContext.MailCompositionContainer.Container, pipelineContext.MailCompositionContainer.ProvideScoreCalculator(), ConfigureGetOriginalLocation);
                ClearCachedMessageBody(demSelectionParameters);

                if (_dlpSettings.DisableDlpAfterThirdParty)
                {
                    // Acknowledged tags from the wrapper are appended only when the
                    // DisableDlpAfterThirdParty setting is on.
                    demSelectionParameters.AppendTags(wrapper.AckTags);
                }

                return demSelectionParameters;
            }
            catch (Exception e) when (!_versionChangedProvider.HasVersionChanged())
            {
                // As in the outer handler, the exception filter chooses between a generic message
                // and the restart prompt, depending on whether the add-in version changed.
                throw new PipelineOperationException(nameof(PerformDlpPipelineOperation), "Unable to create dem selection parameters", e);
            }
            catch (Exception e)
            {
                throw new PipelineOperationException(nameof(PerformDlpPipelineOperation), "The Obrabex addin has changed, please restart Outlook", e);
            }
        }

        public override string Name => nameof(PerformDlpPipelineOperation);

        /// <summary>
        /// Returns the source location stored in a file node's extra data. It returns null when no
        /// file node results, when the node has no extra data, or when that data fails to load, so
        /// one bad node does not fail the selection.
        /// </summary>
        private string ConfigureGetOriginalLocation(Sdx.Container.INode node)
        {
            var fileNode = _container.Find(node.NodeId).ToFile();

            if (fileNode?.Extra is null)
            {
                return null;
            }

            try
            {
                return PackageProcessor.SourceFileInfo.Load(fileNode.Extra).SourceLocation;
            }
            catch
            {
                return null;
            }
        }
    }
}
