using Obrabex.Libraries.Core.Functional;
using Obrabex.Libraries.SwitchPackager.Pipelines.Context;
using Obrabex.Libraries.SwitchPackager.Pipelines.Senders;

using Optional;

namespace Obrabex.Libraries.SwitchPackager.Pipelines
{
    /// <summary>
    /// Obrabex Sdx- Send Email Pipeline Interface
    /// </summary>
    public interface ISendPipeline : IPipeline
    {
        /// <summary>
        /// Adds the composition context.
        /// </summary>
        /// <param name="mailComposeContext">The mail composition context.</param>
        /// <returns></returns>
        ISendPipeline WithCompositionContext(IMailComposeContext mailComposeContext);

        /// <summary>
        /// Processes the mail.
        /// </summary>
        /// <returns>
        /// SuccessResult or CancelResult. 
        /// </returns>
        Option<SuccessResult, CancelResult> ProcessMail();
 
        /// <summary>
        /// For user interface processing
        /// </summary>
        /// <param name="hwnd">The hwnd.</param>
        /// <returns></returns>
        ISendPipeline WithDialogParent(nint hwnd);
    }
}
