/*
 * Holds scoring options that XmlSerializer maps to attributes in the clientpolicies namespace.
 * TimeSpan values are hidden from the serializer and carried by string proxy properties typed as
 * duration. The ShouldSerialize methods leave out zero, false and null attributes, so default
 * values are omitted from the XML. Equals compares every option, GetHashCode mixes a subset, and
 * Clone gives a shallow copy.
 */
using System;
using System.Xml.Serialization;

namespace Obrabex.Sdx.ClientServer.CommonData.ClientPolicies
{
    [XmlType(Namespace = "http://sdx.obrabex.example/namespace/clientpolicies/1"), Serializable]
    public class ScoreOptions
    {
        /// <summary>
        /// This field is written only through xml_Timeout, which has no ShouldSerialize method, so
        /// the 30-second default is always written.
        /// </summary>
        [XmlIgnore]
        public TimeSpan Timeout = TimeSpan.FromSeconds(30);

        [XmlAttribute("expandArchives")]
        public bool ExpandArchives;
        public bool ShouldSerializeExpandArchives() { return ExpandArchives == true; }

        [XmlAttribute("plaintextFallback")]
        public bool PlaintextFallback;

        [XmlAttribute("maxLength")]
        public long MaxLength;
        public bool ShouldSerializePlaintextFallback() { return PlaintextFallback == true; }
        public bool ShouldSerializeMaxLength() { return MaxLength != 0; }

        [XmlAttribute("timeout", DataType = "duration")]
        public string xml_Timeout
        {
            get
            {
                // The value is written in TimeSpan.ToString form, for example 00:00:30 for 30
                // seconds; reading goes through XmlTimeSpan.Parse.
                return Timeout.ToString();
            }
            set
            {
                Timeout = XmlTimeSpan.Parse(value);
            }
        }

        [XmlIgnore]
        public TimeSpan? TotalTimeout;

        [XmlAttribute("totalTimeout", DataType = "duration")]
        public string xml_TotalTimeout
        {
            get
            {
                return TotalTimeout?.ToString();
            }
            set
            {
                // An absent or empty attribute maps back to null, and null is not written, so an
                // unset total timeout round-trips as absent.
                TotalTimeout = string.IsNullOrEmpty(value) ? default(TimeSpan?) : XmlTimeSpan.Parse(value);
            }
        }
        public bool ShouldSerializexml_TotalTimeout() { return TotalTimeout != null; }

        [XmlIgnore]
        public TimeSpan? GatewayTimeout;

        [XmlAttribute("timeoutGateway", DataType = "duration")]
        public string xml_TimeoutGateway
        {
            get
            {
                return GatewayTimeout?.ToString();
            }
            set
            {
                GatewayTimeout = string.IsNullOrEmpty(value) ? default(TimeSpan?) : XmlTimeSpan.Parse(value);
            }
        }
        /// <summary>
        /// This method belongs to xml_TotalTimeoutGateway and checks GatewayTotalTimeout; the
        /// method for xml_TimeoutGateway comes after that property.
        /// </summary>
        public bool ShouldSerializexml_TotalTimeoutGateway() { return GatewayTotalTimeout != null; }

        [XmlIgnore]
        public TimeSpan? GatewayTotalTimeout;

        [XmlAttribute("totalTimeoutGateway", DataType = "duration")]
        public string xml_TotalTimeoutGateway
        {
            get
            {
                return GatewayTotalTimeout?.ToString();
            }
            set
            {
                GatewayTotalTimeout = string.IsNullOrEmpty(value) ? default(TimeSpan?) : XmlTimeSpan.Parse(value);
            }
        }
        public bool ShouldSerializexml_TimeoutGateway() { return GatewayTimeout != null; }

        [XmlAttribute("uploadScores")]
        public bool UploadScores;
        public bool ShouldSerializeUploadScores() { return UploadScores == true; }
        [XmlAttribute("classification")]
        public int Classification;
        [XmlAttribute("imageMetadata")]
        public bool ImageMetadata;
        [XmlAttribute("imageMinPixels")]
        public int ImageMinPixels;
        [XmlAttribute("hints")]
        public string Hints;

        public bool ShouldSerializeClassification() { return Classification != 0; }
        public bool ShouldSerializeImageMetadata() { return ImageMetadata != false; }
        public bool ShouldSerializeImageMinPixels() { return ImageMinPixels != 0; }
        public bool ShouldSerializeHints() { return Hints != null; }

        /// <summary>
        /// Classification is compared and is part of the hash code, so equal options
        /// hash alike.
        /// </summary>
        public override bool Equals(object obj)
        {
            var b = obj as ScoreOptions;
            if (b == null)
            {
                return false;
            }

            // Hints are compared by ordinal string equality, and nullable timeouts match only when
            // both are null or both hold the same value.
            return ExpandArchives == b.ExpandArchives &&
                UploadScores == b.UploadScores &&
                MaxLength == b.MaxLength &&
                PlaintextFallback == b.PlaintextFallback &&
                Timeout == b.Timeout &&
                TotalTimeout == b.TotalTimeout &&
                GatewayTimeout == b.GatewayTimeout &&
                GatewayTotalTimeout == b.GatewayTotalTimeout &&
                ImageMinPixels == b.ImageMinPixels &&
                ImageMetadata == b.ImageMetadata &&
                Classification == b.Classification &&
                Hints == b.Hints;
        }

        /// <summary>
        /// Every field is a value, a nullable value or a string, so the copy shares no mutable
        /// state.
        /// </summary>
        public ScoreOptions Clone() => (ScoreOptions)MemberwiseClone();

        public override int GetHashCode()
        {
            // Only four of the compared fields are used, so options that differ only in the other
            // fields share a hash.
            return Timeout.GetHashCode() +
                ExpandArchives.GetHashCode() +
                MaxLength.GetHashCode() +
                Classification.GetHashCode();
        }
    }
}
