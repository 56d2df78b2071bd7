/*
 * Declares a dependency that exposes a read-only Upn string.
 */
namespace Obrabex.Libraries.SessionRequirements
{
    public interface IRequireTokenInformation
    {
        string Upn { get; }
    }
}
