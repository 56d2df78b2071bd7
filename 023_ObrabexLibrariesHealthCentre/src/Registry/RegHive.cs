using Microsoft.Win32;

namespace Obrabex.Libraries.HealthCentre.Registry
{
    /// <summary>
    /// Registry hives the health centre reads; each value casts to its RegistryHive.
    /// </summary>
    public enum RegHive
    {
        CurrentUser = RegistryHive.CurrentUser,
        LocalMachine = RegistryHive.LocalMachine
    }
}
