/*
 * Finds the attachment resolved from the pipeline context in the mail container's tree, by its
 * mapped id. It passes that file node to the container's score calculator. A failure goes to the
 * finisher.
 */
using System;
using System.Linq;
using Obrabex.Libraries.SwitchPackager.Completors.States;
using Obrabex.Libraries.SwitchPackager.Exception;
using Obrabex.Libraries.SwitchPackager.Pipelines;
using Obrabex.Libraries.SwitchPackager.Abstractions;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Operations
{
    /// <summary>
    /// Scores the attachment just added to the mail container, so the DLP score includes it.
    /// </summary>
    internal sealed class ScoreCalculationPipelineOperation : PipelineOperation
    {
        public override void Process(IPipelineContext pipelineContext)
        {
            try
            {
                var mailContainer = pipelineContext.MailCompositionContainer;
                var attachment = pipelineContext.Resolve<ISdxAttachmentWrapperAbstraction>();
                // The search covers every nesting level; no match, or a null result from ToFile,
                // gives null.
                var node = mailContainer.Container.Root.EntriesRecursive.FirstOrDefault(n => n.NodeId == attachment.MappedId)?.ToFile();
                // Without a node nothing is scored and no error is reported.
                if (node != null)
                {
                    mailContainer.ProvideScoreCalculator().GetScore(node);
                }
            }
            catch (Exception e)
            {
                pipelineContext.Finisher.Exception(Name,
                    new PipelineOperationException(Name, "Unable to calculate the attachment score", e)).OperationComplete();
            }
        }

        public override string Name => "ScoreCalculationPipelineOperation";
    }
}
