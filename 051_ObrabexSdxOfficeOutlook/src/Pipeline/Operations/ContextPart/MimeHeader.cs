namespace Obrabex.Sdx.Office.Outlook.Pipeline.Operations.ContextPart
{
    /// <summary>
    /// Mime header
    /// </summary>
    internal class MimeHeader
    {
        /// <summary>
        /// Header
        /// </summary>
        public string Header { get; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="header">Header</param>
        public MimeHeader(string header)
        {
            // The header is kept as given and is not checked or parsed.
            Header = header;
        }
    }
}
