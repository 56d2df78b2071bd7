/*
 * Builds the classification record stored with an ingested mail from the current classification
 * policy and a label id. The record holds three values. The first is the policy default for a new
 * mail or for a reply. The second is the given label, or the email default when none is given. The
 * third is the label's sensitivity.
 */
using Obrabex.Libraries.Ingestion.Models;
using Optional;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Office.Outlook.Send;

namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Ingestion.V2
{
    // ReSharper disable once ClassNeverInstantiated.Global
    internal class MailClassificationFactory : IMailClassificationFactory
    {
        private readonly IClassificationResolver _classificationResolver;

        // ReSharper disable once MemberCanBeProtected.Global - Injected by Autofac
        public MailClassificationFactory(IClassificationResolver classificationResolver)
        {
            _classificationResolver = classificationResolver;
        }

        public IngestedClassification Create(string classificationId, bool isReply)
        {
            var classificationPolicy = _classificationResolver.ClassificationPolicy;
            // Sensitivity is looked up from the id as passed, not from the fallback, so a null id
            // gets whatever LabelFrom gives for null.
            return new IngestedClassification(DefaultClassificationId(classificationPolicy, isReply),
                classificationId ?? classificationPolicy.DefaultEmailLabelId,
                ClassificationSensitivity(classificationId));
        }

        private int ClassificationSensitivity(string classificationId)
        {
            Option<SecurityLabel> label = _classificationResolver.LabelFrom(classificationId);
            // Stays 0 when LabelFrom finds no label.
            var sensitivity = 0;
            label.MatchSome(l => sensitivity = l.Sensitivity);
            return sensitivity;
        }

        private string DefaultClassificationId(ClassificationPolicy classificationPolicy, bool isReply) =>
            isReply ? classificationPolicy.DefaultReplyLabelId : classificationPolicy.DefaultEmailLabelId;
    }
}
