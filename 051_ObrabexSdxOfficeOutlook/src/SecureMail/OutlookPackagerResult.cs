namespace Obrabex.Sdx.Office.Outlook.SecureMail
{
    /// <summary>
    /// The Result of Invoking Obrabex's Packager
    /// </summary>
    internal enum OutlookPackagerResult
    {
        /// <summary>
        /// Continue - The Email passes all criteria
        /// </summary>
        Continue,

        /// <summary>
        /// Cancel - The Email did not pass criteria
        /// </summary>
        Cancel,

        /// <summary>
        /// Discard - The email is to be discarded.
        /// </summary>
        Discard
    }
}
