namespace Obrabex.Sdx.Mail.Parts
{
    /// <summary>
    /// A container for type of <see cref="MimeMultiPart"/>
    /// </summary>
    public enum MimeMultiPartType
    {
        /// <summary>
        /// mixed multpart subtype
        /// <para/>
        /// The "multipart/mixed" type is intended for cases where there are
        /// multiple independent body parts that need to be bundled in a
        /// particular order.
        /// <para/>
        /// Any multipart subtypes that are not recognized must be treated as
        /// being of subtype "mixed".
        /// </summary>
        Mixed = 0,
        /// <summary>
        /// alternative multipart subtype
        /// <para/>
        /// The "alternative" type is syntactically identical to "mixed", but the
        /// semantics are different.  In particular, each of the body parts
        /// contains an "alternative" version of the same information.
        /// <para/>
        /// Systems should recognize that the content of the various parts are
        /// interchangeable.
        /// </summary>
        Alternative = 1,
        /// <summary>
        /// related multipart subtype
        /// <para/>
        /// This type is also syntactically identical to "multipart/mixed", but
        /// the semantics are now for the parts to be different parts of an
        /// aggregate whole.
        /// <para/>
        /// One of the parts is the "root" and serves to refer to other parts.
        /// <para/>
        /// The type parameter must be specified and indicates the MIME media type
        /// of the first root body part.
        /// <para/>
        /// It is optional to include the start parameter, which indicates the
        /// content-id of the root body part.
        /// </summary>
        Related = 2,
        /// <summary>
        /// report multipart subtype
        /// <para/>
        /// The "multipart/report" type is used to carry mail system reports,
        /// such as delivery status notifications, back to the sender.
        /// </summary>
        Report = 3,
        /// <summary>
        /// unknown or unsupported multipart subtype
        /// </summary>
        Unknown = 1000
    }
}
