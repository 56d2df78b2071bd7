/*
 * Manages authentication tokens: it turns Secret tokens into session tokens, renews UserToken
 * values and deletes the stored token. Failures are reported through a settable ITokenResults, and
 * it also answers silent-startup and sign-out checks.
 */
namespace Obrabex.ControlLibraries.Authentication.Services.Token
{
	using Obrabex.Common.Crypto;
	using Contracts;

	public interface ITokenManagement
	{
		string TokenPath { get; }

		string AuthenticationServer { get; }

		ITokenResults TokenResults { get; set; }

		void DeleteToken();

		Secret AcquireSessionToken(Secret token);

		Secret SessionTokenFromRefreshTokenWithoutTokenFailure(Secret refreshToken);

		bool IsSilentStartUp();

		bool IsSignOutAllowed();

		UserToken RenewToken(UserToken userToken);
	}
}
