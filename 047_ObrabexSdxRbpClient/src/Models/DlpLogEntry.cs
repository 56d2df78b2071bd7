using System;
using System.Collections.Generic;

namespace Obrabex.Sdx.Rbp.Client.Models
{
    /// <summary>
    /// Date has no ShouldSerialize method, so it is always written, even when it holds
    /// default(DateTime).
    /// </summary>
    public class DlpLogEntry
    {
        /// <summary>
        ///  The date  and time  the  entry  was logged
        /// </summary>
        public DateTime Date { get; set; }
        /// <summary>
        /// The voltage opinion  id
        /// </summary>
        public string OpinionId { get;set; }
        /// <summary>
        /// The security policy id
        /// </summary>
        public string SecurityLabelId { get;  set; }
        /// <summary>
        /// The sensitivity voltage value at the time of the  request
        /// </summary>
        public int? Sensitivity { get;  set; }
        /// <summary>
        /// The stop id  from the list of stops supplied as  part of the request
        /// </summary>
        public string StopId { get;  set; }
        /// <summary>
        /// The client message text in the forms of HTML
        /// </summary>
        public string MessageText { get;  set; }
        /// <summary>
        /// If a  tag based deployment, tag name from the  metadata tag used
        /// </summary>
        public string RequestTagName { get;  set; }
        /// <summary>
        /// True if the  message   was encrypted  
        /// </summary>
        public bool? Encrypted { get;  set; }
        /// <summary>
        /// The type of DEM event:  warn , block, justify,  allow
        /// </summary>
        public string DemType { get;  set; }
        /// <summary>
        /// The DEM event id which links warning  request  logs for a given  user
        /// </summary>
        public string DemId { get;  set; }
        /// <summary>
        /// An array of  keywords detected  , each keyword MUST be a string
        /// </summary>
        public ICollection<string> Keywords;
        /// <summary>
        /// The object  MAY contain an array of captured data that is not keyword related
        /// </summary>
        public ICollection<Capture> Captures { get; set; }
        /// <summary>
        /// If a metadata deployment the tags sent by the client as part of the message, each tag MUST  be a string
        /// </summary>
        public ICollection<string> Tags;
        
        #region ShouldSerialize

        /// <summary>
        /// Serializers that honour the ShouldSerialize{Property} naming pattern call these by
        /// reflection, so the name must match its member exactly; renaming a property without
        /// renaming its method makes the member always serialize.
        /// </summary>
        private bool ShouldSerializeSecurityLabelId()
        {
            return !string.IsNullOrEmpty(SecurityLabelId);
        }

        private bool ShouldSerializeStopId()
        {
            return !string.IsNullOrEmpty(StopId);
        }

        private bool ShouldSerializeOpinionId()
        {
            return !string.IsNullOrEmpty(OpinionId);
        }

        private bool ShouldSerializeMessageText()
        {
            return !string.IsNullOrEmpty(MessageText);
        }

        private bool ShouldSerializeRequestTagName()
        {
            return !string.IsNullOrEmpty(RequestTagName);
        }

        private bool ShouldSerializeDemType()
        {
            return !string.IsNullOrEmpty(DemType);
        }

        private bool ShouldSerializeDemId()
        {
            return !string.IsNullOrEmpty(DemId);
        }

        /// <summary>
        /// Keywords, Captures and Tags are left out only when null; an empty collection is still
        /// written, unlike the string members, where an empty string is dropped too.
        /// </summary>
        private bool ShouldSerializeKeywords()
        {
            return Keywords != null;
        }

        private bool ShouldSerializeCaptures()
        {
            return Captures != null;
        }

        /// <summary>
        /// Tags and Keywords are public fields, not properties, so whether their ShouldSerialize
        /// methods are consulted depends on the serializer handling fields.
        /// </summary>
        private bool ShouldSerializeTags()
        {
            return Tags != null;
        }

        /// <summary>
        /// A null Encrypted is left out entirely; false still serializes, so "not encrypted" and
        /// "unknown" stay distinct.
        /// </summary>
        private bool ShouldSerializeEncrypted()
        {
            return Encrypted.HasValue;
        }

        /// <summary>
        /// Same rule as Encrypted: a Sensitivity of 0 is written, only null is left out.
        /// </summary>
        private bool ShouldSerializeSensitivity()
        {
            return Sensitivity.HasValue;
        }
        #endregion
    }
}
