namespace Obrabex.Sdx.Office.Outlook.Internal
{
    /// <summary>
    /// Choices for sending a message unprotected when protection does not go ahead.
    /// </summary>
    internal enum AnonymousSend { NoSend, SendPlainOnCancel, SendPlainIfNotSignedIn, Cancel = SendPlainOnCancel /* the legacy operational mode's name for SendPlainOnCancel */ };
}
