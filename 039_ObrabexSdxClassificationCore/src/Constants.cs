using System;
using System.Linq;

namespace Obrabex.Sdx.ClassificationCore
{
    /// <summary>
    /// Standard classification properties and IDs
    /// </summary>
    public static class Constants
    {
        //Constant definitions taken from the Secure Classification DLL classes
        //These VSTO/SWITCHDLL constants are applied to open Office documents for backward
        //compatiblity with older Connect agents on Office content.
        //These fields are applied to Classification v2 and are applied across content types.

        #region Constant shared with Switchdll [
        /// <summary>
        /// Classification ID property. Used on Office content only.
        /// </summary>
        public const string DOCINFO_Id = "SW-CLASSIFICATION-ID";

        /// <summary>
        /// SDX Document Lineage ID. Used on Office content only.
        /// </summary>
        public const string DOCINFO_DocId = "SW-DOC-ID";

        /// <summary>
        /// Cached DLP score ID. Used on Office content only.
        /// </summary>
        public const string DOCINFO_CachedDLPScore = "SW-CACHED-DLP-SCORE";

        /// <summary>
        /// Cached classification score ID. Used on Office content only.
        /// </summary>
        public const string DOCINFO_CachedClassificationId = "SW-CACHED-CLASSIFICATION-ID";

        /// <summary>
        /// Custom document property ID for the date / time the classification was made
        /// Used on Office content only.
        /// </summary>
        public const string DOCINFO_Date = "SW-CLASSIFICATION-DATE";

        /// <summary>
        /// Custom document property ID used to identify the user that made the classification
        /// Used on Office content only.
        /// </summary>
        public const string DOCINFO_User = "SW-CLASSIFIED-BY";

        /// <summary>
        /// Custom document property ID for file metadata that should also be classified.
        /// Used on Office content only.
        /// </summary>
        public const string DOCINFO_Metadata = "SW-META-DATA";

        /// <summary>
        /// Custom document property identifies header for Word document.
        /// Used on Office content only.
        /// </summary>
        public const string DOCINFO_SWHeader = "SW-CLASSIFY-HEADER";

        /// <summary>
        /// Custom document property identifies footer for Word document.
        /// Used on Office content only.
        /// </summary>
        public const string DOCINFO_SWFooter ="SW-CLASSIFY-FOOTER";

        /// <summary>
        /// Custom document property identifies watermark for Word document.
        /// Used on Office content only.
        /// </summary>
        public const string DOCINFO_SWWatermark = "SW-CLASSIFY-WATERMARK";

        /// <summary>
        /// Custom document property identifies classified document fingerprint.
        /// Used on Office content only.
        /// </summary>
        public const string DOCINFO_Fingerprint = "SW-FINGERPRINT";
        #endregion

        #region Meta Data properties

        /// <summary>
        /// Legacy Property identifier for classification id (replaced by <see cref="DOCINFO_Id"/>)
        /// Used on Office content only.
        /// </summary>
        public const string LEGACY_DOCINFO_Id = "classificationId";

        /// <summary>
        /// Legacy Property identifier for document lineage id (replaced by <see cref="DOCINFO_DocId"/>)
        /// Used on Office content only.
        /// </summary>
        public const string LEGACY_DOCINFO_DocId = "sdxDocId";

        /// <summary>
        /// Legacy Property identifier for classification timestamp (replaced by <see cref="DOCINFO_Date"/>)
        /// Used on Office content only.
        /// </summary>
        public const string LEGACY_DOCINFO_Date = "classificationDate";

        /// <summary>
        /// Legacy Property identifier for classification userId (replaced by <see cref="DOCINFO_User"/>)
        /// Used on Office content only.
        /// </summary>
        public const string LEGACY_DOCINFO_User = "classifiedBy";

        /// <summary>
        /// Legacy Property identifier for metadat classification (replaced by <see cref="DOCINFO_Metadata"/>)
        /// Used on Office content only.
        /// </summary>
        public const string LEGACY_DOCINFO_Metadata = "SwitchMetadata";
        #endregion

        #region [ Changes introduced by classification v2 ]

        /// <summary>
        /// Serialized classification stamp property. Used on all supported content types.
        /// </summary>
        public const string DOCINFO_Stamp = "SW-CLASSIFY-STAMP";

        //Custom XML stamp identifier
        /// <summary>
        /// Custom XML part StampId value that represents classification information.
        /// Used on Office content until classification version 15.0, after that a Tag is added.
        /// </summary>
        public const string CustomXml_StampId = "SW_CLASSIFY_STAMP";

        /// <summary>
        /// Integer identifier of the classification stamp.
        /// </summary>
        public const int PdfStampId = 11235813;
        #endregion

        #region [ Failsafe checking for SDX properties ]

        /// <summary>
        /// Determines if a given property name matches those used for storing SDX classification information.
        /// </summary>
        /// <param name="propertyName">The string to check</param>
        /// <returns>True if string matches a known SDX Classification property, false otherwise</returns>
        public static bool IsLegacySDXProperty(string propertyName)
        {
            // These literals must match the DOCINFO_* constants above, since renaming or changing
            // a constant does not update this list. string.Equals here is ordinal and
            // case-sensitive, and a null name returns false. The LEGACY_DOCINFO_* names and the
            // stamp property are not matched here. Because the values are const, callers compile
            // them in, so a changed value needs those callers rebuilt.
            return (
                 "SW-CACHED-CLASSIFICATION-ID".Equals(propertyName) ||
                 "SW-CACHED-DLP-SCORE".Equals(propertyName) ||
                 "SW-CLASSIFICATION-DATE".Equals(propertyName) ||
                 "SW-DOC-ID".Equals(propertyName) ||
                 "SW-FINGERPRINT".Equals(propertyName) ||
                 "SW-CLASSIFICATION-ID".Equals(propertyName) ||
                 "SW-CLASSIFY-FOOTER".Equals(propertyName) ||
                 "SW-CLASSIFY-HEADER".Equals(propertyName) ||
                 "SW-CLASSIFY-WATERMARK".Equals(propertyName) ||
                 "SW-META-DATA".Equals(propertyName) ||
                 "SW-CLASSIFIED-BY".Equals(propertyName)
            );
        }

        /// <summary>
        /// Determines if a given property name matches those used for storing SDX classification information.
        /// </summary>
        /// <param name="propertyName">The string to check</param>
        /// <returns>True if string matches a known SDX Classification property, false otherwise</returns>
        public static bool IsSDXProperty(string propertyName)
        {
            // Same names as IsLegacySDXProperty, plus any name starting with "SW-CLASSIFY-STAMP",
            // which covers DOCINFO_Stamp and names that extend it. CustomXml_StampId uses
            // underscores and is not matched. StartsWith without a comparison argument is
            // culture-sensitive. propertyName must not be null, since StartsWith is called on it.
            return (
                 propertyName.StartsWith("SW-CLASSIFY-STAMP") ||
                 "SW-CACHED-CLASSIFICATION-ID".Equals(propertyName) ||
                 "SW-CACHED-DLP-SCORE".Equals(propertyName) ||
                 "SW-CLASSIFICATION-DATE".Equals(propertyName) ||
                 "SW-DOC-ID".Equals(propertyName) ||
                 "SW-FINGERPRINT".Equals(propertyName) ||
                 "SW-CLASSIFICATION-ID".Equals(propertyName) ||
                 "SW-CLASSIFY-FOOTER".Equals(propertyName) ||
                 "SW-CLASSIFY-HEADER".Equals(propertyName) ||
                 "SW-CLASSIFY-WATERMARK".Equals(propertyName) ||
                 "SW-META-DATA".Equals(propertyName) ||
                 "SW-CLASSIFIED-BY".Equals(propertyName)
            );
        }

        #endregion
    }
}
