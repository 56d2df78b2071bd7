/*
 * Lets code check, disable and re-enable the ability to sign out.
 */
namespace Obrabex.Sdx.Office.Outlook.Wrappers
{
    public interface ISignOutLock
    {
        bool SignOutDisabled();

        void DisableSignout();

        void EnableSignout();
    }
}
