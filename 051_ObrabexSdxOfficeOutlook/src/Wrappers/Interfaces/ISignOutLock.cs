/*
 * Disables and re-enables sign-out, and reports whether it is currently disabled.
 */
namespace Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces
{
    internal interface ISignOutLock
    {
        bool SignOutDisabled();
        void DisableSignout();
        void EnableSignout();
    }
}
