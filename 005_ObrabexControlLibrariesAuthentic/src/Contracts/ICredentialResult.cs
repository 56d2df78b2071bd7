/*
 * Callback that receives either a failure model or a success model after credential validation.
 */
namespace Obrabex.ControlLibraries.Authentication.Contracts
{
	using Models;
	
	public interface ICredentialResult
	{
		void ValidationFailure(FailureModel failResult);

		void ValidationSuccess(SuccessModel successResult);
	}
}
