/*
 * Exposes a single read-only UserToken property.
 */
namespace Obrabex.ControlLibraries.Authentication.Services.Token
{
	public interface IPersistentRefreshTokenProvider
	{
		UserToken UserToken { get; }
	}
}
