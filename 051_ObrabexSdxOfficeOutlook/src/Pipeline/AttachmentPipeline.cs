/*
 * Feeds an attachment wrapper into the shared pipeline executor and runs the executor's
 * operations, returning a success or a cancel result. WithCompositionContext has to be called
 * first so the executor works against the right compose context.
 */
using Optional;

using Obrabex.Libraries.SwitchPackager.Abstractions;
using Obrabex.Libraries.SwitchPackager.Pipelines;
using Obrabex.Libraries.SwitchPackager.Pipelines.Context;
using Obrabex.Libraries.SwitchPackager.Pipelines.Senders;

namespace Obrabex.Sdx.Office.Outlook.Pipeline
{
	internal sealed class AttachmentPipeline : PackagerPipeline, IAttachmentPipeline
	{
		public AttachmentPipeline(IPipelineOperationExecutor executor) : base(executor)
		{
		}

		public IAttachmentPipeline WithCompositionContext(IMailComposeContext mailComposeContext)
		{
			Executor.WithConfiguredContext(mailComposeContext);
			return this;
		}

		/// <summary>
		/// AddAttachment and RemoveAttachment have identical bodies, so which operations run
		/// depends on how Executor was set up, not on which method is called.
		/// </summary>
		public Option<SuccessResult, CancelResult> AddAttachment(ISdxAttachmentWrapperAbstraction attachmentWrapperAbstraction)
		{
			Executor.EnrichContext(attachmentWrapperAbstraction);
			return Executor.RunPipelineOperation();
		}
		public Option<SuccessResult, CancelResult> RemoveAttachment(ISdxAttachmentWrapperAbstraction attachmentWrapperAbstraction)
		{
			Executor.EnrichContext(attachmentWrapperAbstraction);
			return Executor.RunPipelineOperation();
		}
	}
}
