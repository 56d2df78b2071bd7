/*
 * Validates a username and Secret password and reports the outcome to an ICredentialResult
 * callback.
 */
namespace Obrabex.ControlLibraries.Authentication.Contracts
{
	using Obrabex.Common.Crypto;

	public interface ICredentialValidation
	{
		void ValidateCredentials(ICredentialResult result, string username, Secret password);
	}
}
