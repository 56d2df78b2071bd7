/*
 * Callback that is notified with a TokenResultFailedType when a token update fails.
 */
namespace Obrabex.ControlLibraries.Authentication.Contracts
{
	using Models;

	public interface ITokenResults
	{
		void TokenUpdatedFailure(TokenResultFailedType failResult);
	}
}
