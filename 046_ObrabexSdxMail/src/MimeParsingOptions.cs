using System;

namespace Obrabex.Sdx.Mail
{
    /// <summary>
    /// Options for parsing MIME headers and messages with <see cref="MimeMessage.Parse(Streams.MimeStreamReader, MimeParsingOptions)"/>
    /// and <see cref="Headers.MimeHeaders.Parse(Streams.MimeStreamReader, MimeParsingOptions)"/> methods
    /// </summary>
    [Flags]
    public enum MimeParsingOptions
    {
        /// <summary>
        /// Go with a strict interpretation of RFC2045/RFC2822, taking empty body data or entities with only a blank header as failures
        /// </summary>
        None = 0,
        /// <summary>
        /// RFC2045 allows removal of parenthesised comments in Content-* and RFC2822 in the other headers
        /// </summary>
        RemoveComments = 1,
        /// <summary>
        /// Headers should be allowed unquoted tspecials, such as comma in the from part.
        /// Whether or not this is strictly allowed is open to strident debate amongst
        /// email RFC committees.
        /// <para/>
        /// An example of this is "From: Sample Company, The Team &lt;someone@sample.example&gt;"
        /// as opposed to requiring "From: "Sample Company, The Team" &lt;someone@sample.example&gt;"
        /// </summary>
        AllowQuotes = 2
    }
}
