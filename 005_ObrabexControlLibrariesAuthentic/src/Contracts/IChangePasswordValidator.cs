/*
 * Changes a user's password from old and new Secret values and reports the outcome through
 * IChangePasswordResults.
 */
namespace Obrabex.ControlLibraries.Authentication.Contracts
{
	using Obrabex.Common.Crypto;

	public interface IChangePasswordValidator
	{
		void ChangePassword(
			IChangePasswordResults passwordChangeResults,
			string username,
			Secret oldPassword,
			Secret newPassword);
	}
}
