/*
 * Keeps one flag that blocks sign-out; each Disable or Enable call sets it and invalidates the
 * add-in ribbon so the ribbon is refreshed against the new value.
 */
using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;

namespace Obrabex.Sdx.Office.Outlook.Internal
{
    internal sealed class SignOutLock : ISignOutLock
    {
        /// <summary>
        /// False until DisableSignout runs, so sign-out starts enabled.
        /// </summary>
        private bool _disableSignout;

        public void DisableSignout()
        {
            _disableSignout = true;
            Globals.SwitchAddin.InvalidateRibbon();
        }

        public void EnableSignout()
        {
            _disableSignout = false;
            Globals.SwitchAddin.InvalidateRibbon();
        }

        public bool SignOutDisabled()
        {
            return _disableSignout;
        }
    }
}
