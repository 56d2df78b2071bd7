/*
 * Opinion data returned by the risk web service. GetOpinionResponse bundles a header, recipients
 * grouped by risk, scored address suggestions, protection notes and tags. It also carries the same
 * membership and expansion results that ExpandResponse holds. Optional properties drop out through
 * their ShouldSerialize checks. Enum values, the header, risk groups, protection information and
 * tags have no such check.
 */
using System.Collections.Generic;

#pragma warning disable CS1591

namespace Obrabex.Sdx.Rbp.Client.Models
{
    // This file contains the models that are serialized by the Risk web service responses

    #region Models
    public class OpinionHeader
    {
        public string Text { get; set; }
        public string ToolTip { get; set; }
    }

    public class OpinionRiskGroup
    {
        public string Text { get; set; }
        public string Title { get; set; }
        public string ToolTip { get; set; }
        public string Color { get; set; }
        public int? DisplayCount { get; set; }
        public int? Priority { get; set; }

        /// <summary>
        /// People starts as an empty list, so code building a risk group can add recipients without
        /// creating the list first.
        /// </summary>
        public ICollection<OpinionRecipient> People { get; set; } = new List<OpinionRecipient>();
    }


    public class OpinionRecipient
    {
        public string Name { get; set; }
        public string Email { get; set; }
        public string ToolTip { get; set; }
        public OpinionRecipientActionType ActionType { get; set; }
        public string ActionParameter { get; set; }
        public string Icon { get; set; }

        /// <summary>
        /// Only ToolTip, Icon and ActionParameter are optional; name, email and action type have no
        /// check and are always included.
        /// </summary>
        public bool ShouldSerializeToolTip()
        {
            return ToolTip != null;
        }

        public bool ShouldSerializeIcon()
        {
            return Icon != null;
        }

        public bool ShouldSerializeActionParameter()
        {
            return ActionParameter != null;
        }
    }

    public class OpinionSuggestedFriend
    {
        public string Address { get; set; }
        public double Score { get; set; }
    }

    public class OpinionProtectionInformation
    {

        public OpinionProtectionInformationLevel IconType { get; set; }
        public string Text { get; set; }
        public string ToolTip { get; set; }
        public OpinionProtectionInformationActionType ActionType { get; set; }
        public string ActionText { get; set; }
    }

    public class OpinionTag
    {
        public string Name { get; set; }
        public ICollection<string> Values { get; set; }
        public ICollection<string> Matches { get; set; }

        /// <summary>
        /// Values and Matches are omitted only when null, so an empty collection is still written
        /// as an empty list.
        /// </summary>
        public bool ShouldSerializeValues()
        {
            return Values != null;
        }

        public bool ShouldSerializeMatches()
        {
            return Matches != null;
        }
    }
    #endregion

    // Services responses
    #region Responses
    public class GetOpinionResponse
    {
        public string OpinionId { get; set; }

        /// <summary>
        /// Opinion Service failed
        /// </summary>
        public bool? IsOpinionFailed { get; set; }
        public OpinionHeader HeaderText { get; set; }
        /// <summary>
        /// Each OpinionRiskGroup holds its own people, display text, colour and optional priority
        /// and display count. The recipients reach callers nested inside these groups rather than
        /// as one flat list.
        /// </summary>
        public ICollection<OpinionRiskGroup> Recipients { get; set; }

        /// <summary>
        /// Expand failed
        /// </summary>
        public bool? IsExpandFailed { get; set; }

        public ICollection<OpinionSuggestedFriend> SuggestFriends { get; set; }
        public OpinionRiskLevel RiskLevel { get; set; }
        public ICollection<OpinionProtectionInformation> ProtectionInformation { get; set; }
        public ICollection<OpinionTag> Tags { get; set; }

        public ICollection<MemberOfResponse> MemberOf { get; set; }
        public ICollection<Recipient> Expanded { get; set; }

        public bool ShouldSerializeIsExpandFailed()
        {
            // HasValue is used rather than the value itself, so false is still sent and only a
            // missing flag is dropped: false is written, null is omitted.
            return IsExpandFailed.HasValue;
        }

        public bool ShouldSerializeIsOpinionFailed()
        {
            // Same rule as the expand flag: an explicit false survives serialization, an unset
            // value does not.
            return IsOpinionFailed.HasValue;
        }

        public bool ShouldSerializeExpanded()
        {
            return Expanded != null;
        }

        public bool ShouldSerializeMemberOf()
        {
            return MemberOf != null;
        }

        public bool ShouldSerializeSuggestFriends()
        {
            return SuggestFriends != null;
        }
    }
    #endregion
}
#pragma warning restore CS1591
