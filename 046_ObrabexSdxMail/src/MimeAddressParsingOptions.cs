using System;

namespace Obrabex.Sdx.Mail
{
    /// <summary>
    /// Options for parsing a <see cref="MimeAddress"/>
    /// </summary>
    [Flags]
    public enum MimeAddressParsingOptions
    {
        /// <summary>
        /// No options. Will be strict over what addresses it can parse.
        /// </summary>
        None = 0,
        /// <summary>
        /// Permit recipients representations to include parentheses.
        /// </summary>
        /// <remarks>
        /// This option allows parsing from headers that may contain unencoded
        /// comments in the sender/recip strings.
        /// <code>e.g. "JANE DOE (SALES AND MARKETING TEAM)"</code>
        /// </remarks>
        PermitParentheses = 1,
        /// <summary>
        /// Decode RfC2047 encoded-words present in recipient names.
        /// </summary>
        DecodeEncodedWords = 2,
        /// <summary>
        /// Allow parsing of empty addresses e.g. "&lt;&gt;"
        /// </summary>
        AllowEmptyAddresses = 4,
        /// <summary>
        /// Allow parsing of "null" addresses e.g "&lt;&gt;"
        /// </summary>
        AllowNullAddresses = 8
    }
}
