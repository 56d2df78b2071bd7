namespace Obrabex.Sdx.ClassificationCore
{
    /// <summary>
    /// An interface that describes the content referenced in a classification stamp.
    /// </summary>
    public interface IContentReference
    {
        /// <summary>
        /// A hash of the <see cref="MinHash"/>. This is an alternative to the MinHashes included from older SDX
        /// versions and can be used during fuzzy matching: exact matches are significantly faster than using the
        /// MinHash value array.
        /// </summary>
        byte[] ContentHash { get; }

        /// <summary>
        /// A count of bytes in the message content as necessary to compute the ContentHash
        /// </summary>
        long? ContentLength { get; }

        /// <summary>
        /// A list of values used by a sub-type identify algorithm to fuzzy match the labelled content against other
        /// content. The MinHash is guaranteed to be 20 bytes in length, clients should use <see cref="MinHashVersion"/>
        /// to determine the calculation used to generate the MinHash.
        /// </summary>
        byte[] MinHash { get; }

        /// <summary>
        /// Identifies the algorithm used to generate the contents of <see cref="MinHash"/>
        /// </summary>
        string MinHashVersion { get; }
    }
}
