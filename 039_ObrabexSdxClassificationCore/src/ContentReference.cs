using System;

namespace Obrabex.Sdx.ClassificationCore
{
    /// <summary>
    /// Wraps a set of content fingerprint instances.
    /// </summary>
    [Serializable]
    public class ContentReference : IContentReference
    {
        /// <summary>
        /// Gets or sets the content hash.
        /// </summary>
        /// <value>
        /// The content hash.
        /// </value>
        public byte[] ContentHash { get; set; }

        /// <summary>
        /// Gets the content length.
        /// </summary>
        /// <value>
        /// The content length.
        /// </value>
        public long? ContentLength { get; set; }

        /// <summary>
        /// Gets or sets Minhash version used to calculate the minhash.
        /// </summary>
        public string MinHashVersion { get; set; }

        /// <summary>
        /// Gets or sets the MinHash algorithm applied to the content.
        /// </summary>
        /// <value>
        /// The min hash.
        /// </value>
        public byte[] MinHash { get; set; }

        /// <summary>
        /// Convert to user-friendly string.
        /// </summary>
        /// <returns>description</returns>
        public override string ToString()
        {
            // Only ContentHash appears, and a null hash gives "Content(Ch: )". ContentLength and
            // both MinHash values are left out, so two references can print alike yet differ.
            return "Content(Ch: " + (ContentHash == null ? null : Convert.ToBase64String(ContentHash)) + ")";
        }
    }
}
