namespace Obrabex.Sdx.Office.Outlook.SecureMail.Dem
{
    /// <summary>The processed flag EmailCompletor writes: LeaveAsIs (0) leaves the body and files to the gateway, Text (1) says the client already made the text form.</summary>
    internal static class DocumentType
    {
        public const int LeaveAsIs = 0;
        public const int Text = 1;
    }
}
