/*
 * Looks up security labels in the classification policy of the current session.
 */
using System;
using System.Linq;
using Obrabex.Libraries.SessionManagement;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Optional;

namespace Obrabex.Sdx.Office.Outlook.Send
{
    sealed class ClassificationResolver : IClassificationResolver
    {
        private readonly IEsiSession _session;

        public ClassificationResolver(IEsiSession session)
        {
            _session = session;
        }

        /// <summary>
        /// Matches by Id using an ordinal, case-insensitive comparison and takes the first match,
        /// so "abc" finds a label whose Id is "ABC". No match, including a null classificationId,
        /// gives None.
        /// </summary>
        public Option<SecurityLabel> LabelFrom(string classificationId)
        {
            var matchingLabelFromId = ClassificationPolicy.Labels.
                FirstOrDefault(x => x.Id.Equals(classificationId, StringComparison.OrdinalIgnoreCase));
            if (matchingLabelFromId != null)
            {
                return Option.Some(matchingLabelFromId);
            }

            return Option.None<SecurityLabel>();
        }

        /// <summary>
        /// Fetched from the session on every access, so each LabelFrom call reads the policy as it
        /// is at that moment.
        /// </summary>
        public ClassificationPolicy ClassificationPolicy => _session.Policies().GetClassificationPolicy();
    }
}
