/*
 * Authenticates online by username or offline, exposes network status and changes passwords,
 * returning UserToken values.
 */
namespace Obrabex.ControlLibraries.Authentication
{
	using Contracts;
	using Services.Token;

	public interface IAuthenticationService
	{
		UserToken Authenticate(string username);

		UserToken OfflineAuthenticate();

		INetworkStatus Network();

		UserToken ChangePassword(UserToken userToken);
	}
}
