namespace Obrabex.Sdx.Mail.Headers
{
    /// <summary>
    /// A header of free text, e.g. Subject; Value is the body with RFC 2047 encoded-words decoded.
    /// </summary>
    public class UnstructuredHeader : MimeHeader
    {
        public UnstructuredHeader(string headerName, string body)
            : base(headerName, body)
        {
        }

        public string Value
        {
            get { return MimeParseTools.DecodeEncodedWords(Body); }
        }
    }
}
