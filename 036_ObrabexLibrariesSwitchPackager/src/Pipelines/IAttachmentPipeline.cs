using Obrabex.Libraries.Core.Functional;
using Obrabex.Libraries.SwitchPackager.Pipelines.Context;
using Obrabex.Libraries.SwitchPackager.Abstractions;
using Obrabex.Libraries.SwitchPackager.Pipelines.Senders;

using Optional;

namespace Obrabex.Libraries.SwitchPackager.Pipelines
{
    /// <summary>
    /// Obrabex Sdx- Attachment Pipeline Interface
    /// </summary>
    public interface IAttachmentPipeline : IPipeline
    {
        /// <summary>
        /// Adds the composition context.
        /// </summary>
        /// <param name="mailComposeContext">The mail composition context.</param>
        /// <returns></returns>
        IAttachmentPipeline WithCompositionContext(IMailComposeContext mailComposeContext);

        /// <summary>
        /// Attaches the file to outgoing email.
        /// </summary>
        /// <param name="attachmentWrapperAbstraction">The attachment wrapper abstraction.</param>
        /// <returns>
        /// SuccessResult or CancelResult. 
        /// </returns>
        Option<SuccessResult, CancelResult> AddAttachment(ISdxAttachmentWrapperAbstraction attachmentWrapperAbstraction);

        /// <summary>
        /// Removes the attachment from outgoing email.
        /// </summary>
        /// <param name="attachmentWrapperAbstraction">The attachment wrapper abstraction.</param>
        /// <returns>
        /// SuccessResult or CancelResult. 
        /// </returns>
        Option<SuccessResult, CancelResult> RemoveAttachment(ISdxAttachmentWrapperAbstraction attachmentWrapperAbstraction);
    }
}
