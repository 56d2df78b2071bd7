/*
 * Given a username, returns a Uri used for automatic authentication.
 */
namespace Obrabex.ControlLibraries.Authentication
{
	using System;

    public interface IAutoLoginEntry
	{
        Uri AutoAuthenticationIdp(string username);
	}
}
