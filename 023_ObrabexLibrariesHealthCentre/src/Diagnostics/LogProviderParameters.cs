/*
 * Immutable pair of a log base string and a log count, taken as given with no validation.
 */
namespace Obrabex.Libraries.HealthCentre.Diagnostics
{
    public sealed class LogProviderParameters
    {
        public LogProviderParameters(string logBase, int noOfLogs)
        {
            LogBase = logBase;
            NoOfLogs = noOfLogs;
        }

        public string LogBase { get; }

        public int NoOfLogs { get; }
    }
}
