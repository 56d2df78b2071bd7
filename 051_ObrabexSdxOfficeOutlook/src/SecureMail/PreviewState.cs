namespace Obrabex.Sdx.Office.Outlook.SecureMail
{
    /// <summary>What the preview pane shows: None hands back to Outlook's own reading pane.</summary>
    internal enum PreviewState
    {
        None,
        Loading,
        Loaded,
        Decrypted,
        SignIn,
        PolicyNotes,
        OfflineAccess,
        Error,
        PermanentDecrypting,
        PermanentDecrypted
    }
}
