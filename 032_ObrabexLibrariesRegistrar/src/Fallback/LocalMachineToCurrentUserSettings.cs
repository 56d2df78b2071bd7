/*
 * Resolves one WsFedMode value by falling back across three sources in a fixed order. The order is
 * local machine, then current user, then all users. The first source with a value wins. When none
 * has one, the result is -1. The value is worked out once in the constructor and then only exposed
 * for reading, so later registry changes are not reflected here.
 */
using Obrabex.Libraries.Registrar.CurrentUser;
using Obrabex.Libraries.Registrar.Machine;
using Obrabex.Libraries.Registrar.Users;

namespace Obrabex.Libraries.Registrar.Fallback
{
    internal sealed class LocalMachineToCurrentUserSettings : ILocalMachineToCurrentUserSettings
    {
        private readonly ILocalMachineSettings _localMachineSettings;
        private readonly ICurrentUserSettings _currentUserSettings;
        private readonly IUsersSettings _usersSettings;
        public int WsFedMode { get; private set; }

        public LocalMachineToCurrentUserSettings(ILocalMachineSettings localMachineSettings, ICurrentUserSettings currentUserSettings, IUsersSettings usersSettings)
        {
            _localMachineSettings = localMachineSettings;
            _currentUserSettings = currentUserSettings;
            _usersSettings = usersSettings;

            SetKeys();
        }

        /// <summary>
        /// Example: with no machine value, a user value of 2 and an all-users value of 5, the
        /// result is 2, because the current user is checked first.
        /// </summary>
        private void SetKeys()
        {
            if (_localMachineSettings.WsFedMode.HasValue)
            {
                WsFedMode = _localMachineSettings.WsFedMode.Value;
                return;
            }

            if (_currentUserSettings.WsFedMode.HasValue)
            {
                WsFedMode = _currentUserSettings.WsFedMode.Value;
                return;
            }

            if (_usersSettings.WsFedMode.HasValue)
            {
                WsFedMode = _usersSettings.WsFedMode.Value;
                return;
            }

            WsFedMode = -1;
        }
    }
}
