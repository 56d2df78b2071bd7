namespace Obrabex.Sdx.Mail.Headers
{
    /// <summary>
    /// A Message-ID or Content-ID header: body "&lt;id&gt;", Value the id without brackets.
    /// </summary>
    public class IdHeader : MimeHeader
    {
        public IdHeader(string headerName, string body)
            : base(headerName, body)
        {
        }

        public string Value
        {
            get { return Body == null ? null : Body.Trim().Trim('<', '>'); }
        }
    }
}
