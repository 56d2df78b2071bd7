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
        // Names the callers read for a successful sign-in, which TaskDialogs.SignInUser returns as Continue.
        SignedIn = Continue,
        LoggedIn = Continue,
        Log_in = Continue,
    }
}
