/*
 * Wraps the native WinInet InternetSetOption call with handle 0, so the option is not tied to any
 * session handle. Both public methods funnel through SetOption, which always passes a single
 * integer buffer by reference.
 */
namespace Obrabex.ControlLibraries.Authentication.Com
{
	using System.Runtime.InteropServices;

	public static class WinInetHelper
	{
		[DllImport("wininet.dll", EntryPoint = "InternetSetOption", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern bool InternetSetOption(int hInternet, int dwOption, ref int lpBuffer, int dwBufferLength);

		/// <summary>Terminates a browser session created by Microsoft Internet Explorer</summary>
		public static bool EndBrowserSession()
		{
			return SetOption(42, null); // INTERNET_OPTION_END_BROWSER_SESSION = 42
		}

		public static bool SupressCookiePersist()
		{
			return SetOption(81, 3); // INTERNET_OPTION_SUPPRESS_BEHAVIOUR_V1	// Note: 3 = INTERNET_SUPPRESS_RESET_ALL	// https://msdn.microsoft.com/en-us/library/ie/bb332349.aspx
		}

		private static bool SetOption(int settingCode, int? option)
		{
			// A missing option becomes 0, so EndBrowserSession still hands the native call a valid
			// integer-sized buffer.
			int optionVal = option ?? 0;
			return InternetSetOption(0, settingCode, ref optionVal, Marshal.SizeOf(optionVal));
		}
	}
}
