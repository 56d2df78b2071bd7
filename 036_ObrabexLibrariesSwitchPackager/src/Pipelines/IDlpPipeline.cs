using Obrabex.Libraries.Core.Functional;
using Obrabex.Libraries.SwitchPackager.Pipelines.Context;
using Obrabex.Libraries.SwitchPackager.Pipelines.Senders;

using Optional;

namespace Obrabex.Libraries.SwitchPackager.Pipelines
{
    /// <summary>
    /// Obrabex Sdx- Dlp Pipeline Interface
    /// </summary>
    public interface IDlpPipeline : IPipeline
    {
        /// <summary>
        /// Adds the composition context.
        /// </summary>
        /// <param name="mailComposeContext">The mail composition context.</param>
        /// <returns></returns>
        IDlpPipeline WithCompositionContext(IMailComposeContext mailComposeContext);

        /// <summary>
        /// Runs the SDX Data Loss pPervention on the attachments and email.
        /// </summary>
        /// <returns>
        /// SuccessResult or CancelResult. 
        /// </returns>
        Option<SuccessResult, CancelResult> RunDlp();
    }
}
