namespace Obrabex.Sdx.Office.Outlook.Internal
{
    /// <summary>
    /// Results of a sign-in attempt that decide whether processing of an item goes on.
    /// </summary>
    internal enum SignInUserResult
    {
        Continue,
        Cancel,
        Register,
        DisabledForItem,
        NotSignedIn,
    }
}
