/*
 * Models a recipient as the XML element ExpandedRecipient, with optional nested members and proxy
 * addresses. XmlSerializer calls the ShouldSerialize methods to leave unknown or empty values out
 * of the XML.
 */
using System;
using System.Xml.Serialization;

namespace Obrabex.Sdx.Rbp.Client.Models
{
    [Serializable]
    [XmlRoot("ExpandedRecipient")]
    public class Recipient
    {
        public string Ex { get; set; } 

        /// <summary>
        /// This is a separate instance from NoMembers, and the two are compared by reference.
        /// Leaving the members as this sentinel keeps Members out of the XML, while setting
        /// NoMembers serializes an empty list.
        /// </summary>
        public static readonly Recipient[] MembersUnknown = new Recipient[0];

        public static readonly Recipient[] NoMembers = Array.Empty<Recipient>();

        Recipient[] _members = MembersUnknown;

        public string Display { get; set; }

        public string Email { get; set; }

        public RecipientType Type { get; set; }

        [XmlArrayItem("Proxies")]
        public string[] Proxies { get; set; }

        [XmlArrayItem("ExpandedRecipient")]
        public Recipient[] Members
        {
            get => _members;
            set => _members = value;
        }

        public string ExpandId { get; set; }

        public string ETag { get; set; }

        /// <summary>
        /// With Display Ann "A" and Email a@x, this returns "Ann 'A'" &lt;a@x&gt;. If Display is
        /// empty or equals Email, it returns Email alone.
        /// </summary>
        public override string ToString() => !string.IsNullOrEmpty(Display) && Display != Email
           ? "\"" + Display.Trim().Replace("\"", "'") + "\" <" + Email + ">"
            : Email;

        public bool ShouldSerializeEx() => !string.IsNullOrEmpty(Ex);

        public bool ShouldSerializeExpandId() => ExpandId != null;

        public bool ShouldSerializeETag() => ETag != null;

        public bool ShouldSerializeDisplay() => !string.IsNullOrEmpty(Display);

        public bool ShouldSerializeEmail() => !string.IsNullOrEmpty(Email);

        public bool ShouldSerializeMembers() => _members != MembersUnknown;

        public bool ShouldSerializeProxies() => Proxies != null;

        public bool ShouldSerializeType() => Type != RecipientType.Unknown; // Only send the Recipient Type when it is known.
    }
}
