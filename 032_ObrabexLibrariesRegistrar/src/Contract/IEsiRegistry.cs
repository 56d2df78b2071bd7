/*
 * Gives access to the local-machine and current-user Switch settings, with a call to reload the
 * machine settings.
 */
using Obrabex.Libraries.Registrar.CurrentUser;
using Obrabex.Libraries.Registrar.Machine;

namespace Obrabex.Libraries.Registrar.Contract
{
    public interface IEsiRegistry
    {
        ILocalMachineSettings LocalMachineSwitch();
        ICurrentUserSettings CurrentUserSwitch();
        void RefreshLocalMachineSettings();
    }
}
