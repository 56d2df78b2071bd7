/*
 * Names the embedded resources for AuthResourceReader to load, here the HTML error page.
 */
namespace Obrabex.ControlLibraries.Authentication.Common
{
	public static class AuthResources
	{
		public static readonly AuthResource ErrorPage = new AuthResource("Resources.error_page.html");
	}
}
