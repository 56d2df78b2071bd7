namespace Obrabex.Sdx.Mail.Headers
{
    /// <summary>
    /// A Date header; Date is null when the body is not an RFC 2822 date.
    /// </summary>
    public class DateHeader : MimeHeader
    {
        public DateHeader(string headerName, string body)
            : base(headerName, body)
        {
        }

        public System.DateTimeOffset? Date
        {
            get { return MimeParseTools.ParseDate(Body); }
        }
    }
}
