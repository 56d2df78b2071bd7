/*
 * Compares the .NET Framework 4 Release value in the local machine registry with a fixed minimum.
 */
using Microsoft.Win32;

namespace Obrabex.Libraries.Registrar.Machine 
{
    public sealed class EnvironmentSettings : IEnvironmentSettings
    {
        public bool MinimumDotNetInstalled()
        {
            using (var subKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full"))
            {
                // A missing subkey, a missing value, or a Release value that is not an int all
                // give false.
                return subKey?.GetValue("Release") != null && (subKey.GetValue("Release") as int?)>= 394802;
            }
        }
    }
}
