/*
 * Request and response shapes for expanding recipients and checking group membership, plus the
 * classification, capture and software descriptors that travel with them. Each ShouldSerialize
 * method follows the serializer naming convention for optional properties, so a property whose
 * check returns false is left out of the payload. ExpandRequest carries MemberOfRequest queries
 * and recipients to expand, and ExpandResponse returns MemberOfResponse results and expanded
 * recipients.
 */
using System;
using System.Collections.Generic;

namespace Obrabex.Sdx.Rbp.Client.Models
{
    [Serializable]
    public class ExpandRequest : IRbpSoftware
    {
        public ICollection<MemberOfRequest> MemberOf { get; set; }
        public ICollection<Recipient> Expand { get; set; }
        public RbpSoftware Software { get; set; }

        public bool ShouldSerializeExpand()
        {
            return Expand != null;
        }

        public bool ShouldSerializeMemberOf()
        {
            return MemberOf != null;
        }

        /// <summary>
        /// When Software is null the whole descriptor is omitted, so its defaults are only sent
        /// once an RbpSoftware instance is attached.
        /// </summary>
        public bool ShouldSerializeSoftware()
        {
            return Software != null;
        }
    }

    [Serializable]
    public class ExpandResponse
    {
        public ICollection<MemberOfResponse> MemberOf { get; set; }
        public ICollection<Recipient> Expanded { get; set; }

        public bool ShouldSerializeExpanded()
        {
            return Expanded != null;
        }

        public bool ShouldSerializeMemberOf()
        {
            return MemberOf != null;
        }
    }

    [Serializable]
    public class Classification
    {
        public string DefaultLabelId { get; set; }
        public string SelectedLabelId { get; set; }
        public int Sensitivity { get; set; }

        public bool ShouldSerializeDefaultLabelId()
        {
            // Empty strings count as unset here, unlike the null-only checks elsewhere, so both
            // null and "" are left out.
            return !String.IsNullOrEmpty(DefaultLabelId);
        }

        public bool ShouldSerializeSelectedLabelId()
        {
            return !String.IsNullOrEmpty(SelectedLabelId);
        }

        public bool ShouldSerializeSensitivity()
        {
            // A sensitivity of 0 is omitted, so a reader cannot tell an explicit 0 from an absent
            // value; -1 or 2 would be written.
            return Sensitivity != 0;
        }
    }

    [Serializable]
    public class Capture
    {
        /// <summary>
        /// The name or type of the interface being inspected e.g. Subject
        /// </summary>
        public string Location { get; set; }
        /// <summary>
        /// The type of message e.g. CreditCard
        /// </summary>
        public string Category { get; set; }
        public ICollection<string> Matches { get; set; }


        public bool ShouldSerializeMatches()
        {
            return Matches != null;
        }
    }

    [Serializable]
    public class RbpSoftware
    {
        public string Version { get; set; } = "0.0.0.0";
        public string Type { get; set; } = RbpSoftwareType.Outlook.ToString();
    }

    [Serializable]
    public class MemberOfRequest
    {
        public string MemberOfId { get; set; }
        public string Email { get; set; }
        public string Reference { get; set; }
    }

    [Serializable]
    public class MemberOfResponse
    {
        public string MemberOfId { get; set; }
        public bool? IsMemberOf { get; set; }
        public Recipient Group { get; set; }

        public bool ShouldSerializeGroup()
        {
            return Group != null;
        }
    }
}
