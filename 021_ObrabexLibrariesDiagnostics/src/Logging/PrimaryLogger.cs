/*
 * Source name that TraceFactory treats as the primary logger.
 */
namespace Obrabex.Libraries.Diagnostics.Logging;

internal static class PrimaryLogger
{
    public const string SourceName = "Sdx.Client.Outlook";
}
