namespace Obrabex.Sdx.Mail.Headers
{
    /// <summary>
    /// encoding for body data
    /// </summary>
    public enum ContentTransferEncoding
    {
        /// <summary>
        /// No specific encoding (default)
        /// </summary>
        Default,
        /// <summary>
        /// no encoding, all are 7-bit
        /// </summary>
        SevenBit,
        /// <summary>
        /// no encoding, all are 8-bit
        /// </summary>
        EightBit,
        /// <summary>
        /// no encoding, all are binary
        /// </summary>
        Binary,
        /// <summary>
        /// base64 encoding
        /// </summary>
        Base64,
        /// <summary>
        /// quoted printable encoding scheme after RFC2045
        /// </summary>
        QuotedPrintable,
        /// <summary>
        /// .uu file (unix-line-to-unix-line) encoding
        /// </summary>
        UUEncode,
        /// <summary>
        /// encoding type is unknown
        /// </summary>
        Unknown
    }
}
