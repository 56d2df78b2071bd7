/*
 * Options for text extraction, held as public fields and copied whole by Clone.
 */
namespace Obrabex.Sdx.ClientServer.CommonData.ClientPolicies
{
    public class ExtractTextOptions
    {
        public const long DEFAULT_MAX_LENGTH = 100 * 1024 * 1024;
        public bool SupressClassificationInternals = true;
        public long MaxLength = -1;
        public bool AddStampMetadata;
        public bool ImageMetadata;
        public int ImageMinPixels;
        public string Hints;

        /// <summary>
        /// The shallow copy suffices because every field is a value type or a string.
        /// </summary>
        public ExtractTextOptions Clone() => (ExtractTextOptions)MemberwiseClone();
    }
}
