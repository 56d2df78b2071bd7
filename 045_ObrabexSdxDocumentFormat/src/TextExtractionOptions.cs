using System;
using System.IO;

namespace Obrabex.Sdx.DocumentFormat {

    /// <summary>
    /// Plain mutable fields. Pass a Clone() when one call needs different limits without changing a
    /// shared instance. MaxImagePixels defaults to 209,715,200.
    /// </summary>
    public class TextExtractionOptions {

        /// <summary>
        /// Construct a new <see cref="TextExtractionOptions"/>
        /// </summary>
        public TextExtractionOptions() {
        }

        /// <summary>
        /// Gets the user function to process any images that we found that were too large
        /// to be processed normally.
        /// </summary>
        public Action<string, Stream, float, TextWriter> ImageProcessor;

        /// <summary>
        /// Set to true to continue processing if we failed to classify an image. On a normal
        /// classification this causes the image to be classified as clean.
        /// </summary>
        public bool IgnoreClassification = true;

        /// <summary>
        /// Gets/sets the maximum number of pixels allowed in an image.
        /// </summary>
        public int MaxImagePixels = 200 * 1024 * 1024;

        /// <summary>
        /// Gets/sets the minimum number of pixels to attempt to classify an image.
        /// </summary>
        public int MinImagePixels;

        /// <summary>
        /// Gets/sets the maximum number of nested document levels. Zero means that no
        /// object/internal text is found.
        /// </summary>
        public int MaxNested = 3;

        /// <summary>
        /// Gets/sets any pre-conditioning 'hints' for text extraction. These may include things like
        /// escaping of ASCII extended text.
        /// </summary>
        public string Hints;

        /// <summary>
        /// Clone the <see cref="TextExtractionOptions"/>.
        /// </summary>
        /// <returns>A copy.</returns>
        public TextExtractionOptions Clone() {
            // A shallow copy. The clone shares the ImageProcessor delegate and the Hints string.
            // All other fields are value types, so changing them on the clone leaves the original
            // untouched.
            return (TextExtractionOptions)MemberwiseClone();
        }
    }
}
