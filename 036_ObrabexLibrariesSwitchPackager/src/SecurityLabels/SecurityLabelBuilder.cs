/*
 * Looks up a security label by id in the classification policy supplied through the injected
 * requirement. The result feeds MediaPropertiesBuilder.WithLabel.
 */
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using System.Linq;

namespace Obrabex.Libraries.SwitchPackager.SecurityLabels
{
    internal class SecurityLabelBuilder
    {
        private readonly IRequireClassificationPolicy _classificationPolicy;
        private SecurityLabel _securityLabel;

        private SecurityLabelBuilder(IRequireClassificationPolicy classificationPolicy)
        {
            _classificationPolicy = classificationPolicy;
            _securityLabel = new SecurityLabel();
        }

        public static SecurityLabelBuilder Create(IRequireClassificationPolicy classificationPolicy) => new SecurityLabelBuilder(classificationPolicy);

        public SecurityLabelBuilder WithLabel(string securityLabelId) {
            // The policy is fetched again on every WithLabel call.
            var classificationPolicy = _classificationPolicy.ProvideClassificationPolicy();
            // FirstOrDefault replaces the empty label made in the constructor with null when no id
            // matches, so Build then returns null.
            _securityLabel = classificationPolicy.Labels.FirstOrDefault(l => l.Id == securityLabelId);
            return this;
        }

        public SecurityLabel Build() => _securityLabel;
    }
}
