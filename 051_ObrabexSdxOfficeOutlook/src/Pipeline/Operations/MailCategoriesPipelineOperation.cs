/*
 * Applies the Outlook category for the item's classification label, using the classification
 * policy supplied at construction.
 */
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Libraries.SwitchPackager.Pipelines;
using Obrabex.Sdx.Office.Outlook.Internal;
using Obrabex.Sdx.Office.Outlook.Pipeline.Operations.Extensions;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Operations
{
    /// <summary>
    /// Sets the Outlook category of the item's classification label (validators: categories not
    /// disabled, label known).
    /// </summary>
    internal sealed class MailCategoriesPipelineOperation : PipelineOperation
    {
        private readonly IRequireClassificationPolicy _classificationPolicy;

        public MailCategoriesPipelineOperation(IRequireClassificationPolicy classificationPolicy)
        {
            _classificationPolicy = classificationPolicy;
        }

        public override void Process(IPipelineContext pipelineContext)
        {
            // There is no catch here. An error from the policy, the wrapper lookup or the category
            // setter goes to the caller of Process, not to the finisher.
            ItemCategories.SetSwitchLabelCategory(_classificationPolicy.ProvideClassificationPolicy(), pipelineContext.WrapperFromContext(Name));
        }

        public override string Name => "MailCategoriesPipelineOperation";
    }
}
