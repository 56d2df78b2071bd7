/*
 * Contract exposing one non-nullable integer setting, WsFedMode.
 */
namespace Obrabex.Libraries.Registrar.Fallback
{
    public interface ILocalMachineToCurrentUserSettings
    {
        int WsFedMode { get; }
    }
}
