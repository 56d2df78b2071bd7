/*
 * Gives the path where a token is stored and deletes that token.
 */
namespace Obrabex.ControlLibraries.Authentication.Services.Token
{
	public interface ITokenStore
	{
		string TokenPath();

		void Delete();
	}
}
