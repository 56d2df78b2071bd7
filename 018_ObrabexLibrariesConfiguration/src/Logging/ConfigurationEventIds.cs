/*
 * Event identifiers for the configuration trace source; 63001 logs a retrieved group and its
 * settings at verbose level.
 */
using Obrabex.Common.Diagnostics;

namespace Obrabex.Libraries.Configuration.Logging
{
    public enum ConfigurationEventIds
    {
        [TraceEventFormat(System.Diagnostics.TraceEventType.Verbose, "{0} retrieved containing settings: {1}", 2)]
        TraceConfigurationGroup = 63001
    }
}
