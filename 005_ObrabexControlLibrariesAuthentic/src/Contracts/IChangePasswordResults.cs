/*
 * Callback contract that receives the outcome of a password change as either a success model or a
 * failure model.
 */
namespace Obrabex.ControlLibraries.Authentication.Contracts
{
	using Models;
	
	public interface IChangePasswordResults
	{
		void PasswordChangeSuccess(SuccessModel success);

		void PasswordChangeFailure(FailureModel failure);
	}
}
