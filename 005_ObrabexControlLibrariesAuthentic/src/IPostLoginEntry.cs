/*
 * Yields a LogonType from a single Create call that takes no input.
 */
namespace Obrabex.ControlLibraries.Authentication
{
	public interface IPostLoginEntry
	{
		LogonType Create();
	}
}
