/*
 * Saves, loads and deletes a PersistentRefreshToken, and also exposes an ITokenStore.
 */
namespace Obrabex.ControlLibraries.Authentication.Services.Token
{
	public interface IPersistentRefreshTokenFactory
	{
		ITokenStore TokenStore { get; }

		void Delete();

		void Save(PersistentRefreshToken token);

		PersistentRefreshToken Load();
	}
}
