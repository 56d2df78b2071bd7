namespace Obrabex.Sdx.Office.Outlook.SecureMail
{
    /// <summary>
    /// Value for selecting the icon to show at the top left hand corner of a task dialog.
    /// </summary>
    public enum DemTaskDialogIcon
    {
        /// <summary>
        /// Order fixes the underlying values; add new icons only at the end.
        /// </summary>
        Info,
        Warning,
        Error,
        Question
    }
}
