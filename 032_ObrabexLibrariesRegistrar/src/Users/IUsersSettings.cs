/*
 * Per-user contract whose WsFedMode is nullable, unlike the fallback int.
 */
namespace Obrabex.Libraries.Registrar.Users
{
    public interface IUsersSettings
    {
        int? WsFedMode { get; }
    }
}
