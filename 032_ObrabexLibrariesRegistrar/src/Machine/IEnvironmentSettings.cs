/*
 * Contract with one method returning a boolean for the minimum .NET check.
 */
namespace Obrabex.Libraries.Registrar.Machine
{
    public interface IEnvironmentSettings
    {
        bool MinimumDotNetInstalled();
    }
}
