/*
 * Defines the trace event identifiers for the authentication library. Each identifier carries a
 * TraceEventFormat attribute that gives its severity, a message template and the number of
 * arguments the template takes. Callers log by enum value and the attribute supplies the text, so
 * the argument count must stay in step with the template's placeholders.
 */
namespace Obrabex.ControlLibraries.Authentication.ErrorCodes
{
	using System.Diagnostics;
	using Obrabex.Common.Diagnostics;

	/// <summary>
	/// Values run from 20001 to 20036 with no gaps; a new code should take the next free number so
	/// that existing identifiers in logs keep their meaning.
	/// </summary>
	public enum TraceCodes
	{
		/// <summary>
		/// The last attribute argument equals the number of placeholders in the message. Here there
		/// is one {0}, so exactly one value must be supplied.
		/// </summary>
		[TraceEventFormat(TraceEventType.Information, "Esi direct authentication failed {0}", 1)] EsiDirectAuthenticationFailed = 20001,
		/// <summary>
		/// There are no placeholders, so the count is 0 and no arguments are passed.
		/// </summary>
		[TraceEventFormat(TraceEventType.Information, "Esi direct authentication succeeded", 0)] EsiDirectAuthenticationSucceeded = 20002,
		[TraceEventFormat(TraceEventType.Information, "Auto authentication succeeded", 0)] AutoAuthenticationSuceeded = 20003,
		[TraceEventFormat(TraceEventType.Information, "Auto authentication failed {0}", 1)] AutoAuthenticationFailed = 20004,
		[TraceEventFormat(TraceEventType.Information, "Adfs authentication Succeeded", 0)] AdfsAuthenticationSuceeded = 20005,
		[TraceEventFormat(TraceEventType.Information, "Adfs authentication failed {0}", 1)] AdfsAuthenticationFailed = 20006,
		/// <summary>
		/// Two placeholders: the first receives the token kind and the second its expiration, which
		/// gives a count of 2.
		/// </summary>
		[TraceEventFormat(TraceEventType.Information, "Renewed {0} Token, Expiration = {1}", 2)] RenewTokenSucceed = 20007,
		/// <summary>
		/// This uses Warning level, unlike the successful renewal above, so renewal failures stand
		/// out when logs are filtered by severity.
		/// </summary>
		[TraceEventFormat(TraceEventType.Warning, "Failed to renew {0} token {1}", 2)] RenewTokenFailed = 20008,
		[TraceEventFormat(TraceEventType.Information, "Attempting to authenticate using {0}", 1)] AuthenticationMode = 20009,
		/// <summary>
		/// This shares its template with the failure code below except for the final word; both
		/// take the mode and the refresh-token flag.
		/// </summary>
		[TraceEventFormat(TraceEventType.Information, "Authentication mode = {0}, Refresh tokens enabled = {1},  succeeded", 2)] ExchangeSamlAssertionSucceed = 20010,
		[TraceEventFormat(TraceEventType.Information, "Authentication mode = {0}, Refresh tokens enabled = {1},  failed", 2)] ExchangeSamlAssertionFailed = 20011,
		[TraceEventFormat(TraceEventType.Information, "Refreshing Full token succeeded", 0)] RefreshingFullTokenSucceeded = 20012,
		[TraceEventFormat(TraceEventType.Information, "Refreshing Full token failed,  Error={0}", 1)] RefreshingFullTokenFailed = 20013,
		[TraceEventFormat(TraceEventType.Information, "Adfs Direct authentication Failed,  Error={0}", 1)] AdfsDirectAuthenticationFailed = 20014,
		[TraceEventFormat(TraceEventType.Information, "Adfs Direct authentication Succeeded", 0)] AdfsDirectAuthenticationSucceed = 20015,
		/// <summary>
		/// These are paired codes for the online and offline modes, and neither takes arguments.
		/// </summary>
		[TraceEventFormat(TraceEventType.Information, "Working Online", 0)] WorkOnline = 20016,
		[TraceEventFormat(TraceEventType.Information, "Working Offline", 0)] WorkOffline = 20017,
		[TraceEventFormat(TraceEventType.Information, "Loading Sso configuration failed,  Error={0}", 1)] LoadSsoConfigurationFailed = 20018,
		[TraceEventFormat(TraceEventType.Information, "Password changed successfully", 0)] PasswordChangeSucceed = 20019,
		[TraceEventFormat(TraceEventType.Information, "Password change failed,  Error={0}", 1)] PasswordChangeFailed = 20020,
		[TraceEventFormat(TraceEventType.Information, "Loading authentication token using {0}", 1)] LoadAuthenticationToken = 20021,
		[TraceEventFormat(TraceEventType.Information, "Exchange Refresh token for session token succeed", 0)] ExchangeForFullSucceed = 20022,
		[TraceEventFormat(TraceEventType.Warning, "Exchange Refresh token for session token failed,  Error={0}", 1)] ExchangeForFullFailed = 20023,
		[TraceEventFormat(TraceEventType.Information, "Retrieved esi successfully from the global catalog,  esi={0}", 1)] SuccessfullyRetrievedGlobalCatalogInfo = 20024, 
		[TraceEventFormat(TraceEventType.Information, "Login on with headless auto", 0)] UsingHeadlessAuto = 20025,
		[TraceEventFormat(TraceEventType.Information, "Post Auth Configuration", 0)] PostAuthConfiguration = 20026,
		[TraceEventFormat(TraceEventType.Information, "Refreshing Session token succeeded", 0)] RefreshingSessionTokenSucceeded = 20027,
		[TraceEventFormat(TraceEventType.Warning, "Refreshing Session token failed,  Error={0}", 1)] RefreshingSessionTokenFailed = 20028,
		[TraceEventFormat(TraceEventType.Warning, "Unable to determine main window handle for active window,  Error={0}", 1)] UnableToDetermineMainWindowHandle = 20029,
		[TraceEventFormat(TraceEventType.Information, "Global catalog request to {0} resulted in redirect to {1}", 2)] GlobalCatalogRedirect = 20030,
		/// <summary>
		/// A Warning with no arguments; the message itself records the fallback to asking for a
		/// username.
		/// </summary>
		[TraceEventFormat(TraceEventType.Warning, "Did not receive sso configuration from global catalog. Falling back to requesting username.", 0)] GlobalCatalogMissingSsoFallback = 20031,
		/// <summary>
		/// Takes two values in template order: the username from the token first, then the
		/// mailbox's.
		/// </summary>
		[TraceEventFormat(TraceEventType.Warning, "Not using refresh token because of username mismatch token={0} mailbox={1}", 2)] TokenUsernameMismatch = 20032,
		[TraceEventFormat(TraceEventType.Information, "Getting full session token succeeded", 0)] GetFullSessionTokenSucceeded = 20033,
		[TraceEventFormat(TraceEventType.Information, "Session token check succeeded", 0)] SessionTokenCheckSucceeded = 20034,
		[TraceEventFormat(TraceEventType.Warning, "Getting full session token failed,  Error={0}", 1)] GetFullSessionTokenFailed = 20035,
		/// <summary>
		/// This is the last code in the sequence, so the next addition would be 20037.
		/// </summary>
		[TraceEventFormat(TraceEventType.Warning, "Session token check failed,  Error={0}", 1)] SessionTokenCheckFailed = 20036
	}
}
