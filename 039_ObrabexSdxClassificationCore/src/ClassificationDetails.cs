using System.Collections.Generic;

namespace Obrabex.Sdx.ClassificationCore
{
    [System.Serializable]
    public class ClassificationDetails : IClassificationDetails
    {
        /// <summary>
        /// This string is used for the classification id when there isn't one - i.e. unclassified content.
        /// </summary>
        public const string EMPTY_ID = "-";

        /// <summary>
        /// ID of the classification applied
        /// </summary>
        public string ClassificationId { get; set; }
        /// <summary>
        ///  Human readable name of the classification
        /// </summary>
        public string ClassificationName { get; set; }

        /// <summary>
        /// Sensitivity of classification. -1 if not known
        /// </summary>
        public int Sensitivity { get; set; }

        /// <summary>
        /// List of all tags present in the classification
        /// </summary>
        public string[] Tags { get; set; }

        /// <summary>
        /// Gets whether this is an empty or invalid classification.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                // All three conditions must hold: the id equals EMPTY_ID, sensitivity is zero or
                // below, and there are no tags. A new instance has a null id, so it is not empty,
                // while one from CreateEmpty is.
                return EMPTY_ID.Equals(ClassificationId)
                       && Sensitivity <= 0
                       && (Tags == null || Tags.Length == 0);
            }
        }

        /// <summary>
        /// Explicit implementation of interface type for readonly access to collection
        /// </summary>
        IReadOnlyList<string> IClassificationDetails.Tags
        {
            // Returns the same array instance, not a copy, and null stays null.
            get { return Tags; }
        }

        public override string ToString()
        {
            if (IsEmpty)
                return "Classification(empty)";
            else
                return "Classification(" + ClassificationId + ")";
        }

        /// <summary>
        /// Used by XmlSerializer to serialize object or not. See https://msdn.microsoft.com/en-us/library/vstudio/bb629803.aspx
        /// </summary>
        /// <returns>true if it should be serialized, false if not</returns>
        public bool ShouldSerializeClassificationName()
        {
            // A null name is omitted rather than written as an empty element.
            return ClassificationName != null;
        }

        /// <summary>
        /// Used by XmlSerializer to serialize object or not. See https://msdn.microsoft.com/en-us/library/vstudio/bb629803.aspx
        /// </summary>
        /// <returns>true if it should be serialized, false if not</returns>
        public bool ShouldSerializeTags()
        {
            // Null tags are omitted, while an empty array is still written.
            return Tags != null;
        }

        /// <summary>
        /// Used by XmlSerializer to serialize object or not. See https://msdn.microsoft.com/en-us/library/vstudio/bb629803.aspx
        /// </summary>
        /// <returns>true if it should be serialized, false if not</returns>
        public bool ShouldSerializeIsEmpty()
        {
            // IsEmpty is computed and read-only, so it is never written.
            return false;
        }

        /// <summary>
        /// Create empty classification details
        /// </summary>
        /// <returns>Empty classification details</returns>
        public static ClassificationDetails CreateEmpty()
        {
            // Sensitivity -1 marks an unknown sensitivity. Tags stay null, so IsEmpty is true for
            // this instance.
            return new ClassificationDetails()
            {
                Sensitivity = -1,
                ClassificationId = EMPTY_ID
            };
        }
    }
}
