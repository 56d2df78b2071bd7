/*
 * Produces a UserToken from a username or a LogonType, or modifies an existing UserToken.
 */
namespace Obrabex.ControlLibraries.Authentication
{
	using Services.Token;

	public interface ILoginEntry
	{
		UserToken Create(string username);

        UserToken Create(LogonType logon);

		UserToken Modify(UserToken userToken);
	}
}
