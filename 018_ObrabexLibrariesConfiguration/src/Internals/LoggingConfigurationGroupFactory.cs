/*
 * Decorates another group factory so that each group it returns is also written to the trace.
 * After the inner Get, it reflects over the group type's public properties whose type is exactly
 * ConfigurationSetting<T>, skips names on a fixed do-not-log list, and traces their ToString
 * values. The values are joined into one comma-separated line under the group type's name.
 */
using Obrabex.Common.Diagnostics;
using Obrabex.Libraries.Configuration.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Obrabex.Libraries.Configuration.Internals
{
    internal sealed class LoggingConfigurationGroupFactory<TConfigurationGroup> : IConfigurationGroupFactory<TConfigurationGroup>
        where TConfigurationGroup : IConfigurationGroup
    {
        private readonly ITraceSource<ConfigurationEventIds> _traceSource;
        private readonly IConfigurationGroupFactory<TConfigurationGroup> _impl;
        /// <summary>
        /// Matched against property names ignoring case, so it excludes
        /// DlpSettings.DisableDlpAfterThirdParty.
        /// </summary>
        private readonly IEnumerable<string> _doNotLog = new string[] { "DisableDLPAfterThirdParty" };

        public LoggingConfigurationGroupFactory(ITraceSource<ConfigurationEventIds> traceSource, IConfigurationGroupFactory<TConfigurationGroup> impl)
        {
            _traceSource = traceSource;
            _impl = impl;
        }

        public TConfigurationGroup Get()
        {
            var result = _impl.Get();
            // Properties are taken from the generic argument, not from the runtime type of the
            // result, so a property that exists only on a more derived type is not traced.
            var configurationGroupType = typeof(TConfigurationGroup);

            var propertyValues = configurationGroupType
                .GetProperties()
                .Where(p => p.PropertyType.IsGenericType && p.PropertyType.GenericTypeArguments.Length == 1)
                .Where(p => p.PropertyType == typeof(ConfigurationSetting<>).MakeGenericType(p.PropertyType.GenericTypeArguments))
                .Where(p => !_doNotLog.Contains(p.Name, StringComparer.InvariantCultureIgnoreCase))
                .Select(p => p.GetValue(result).ToString())
                .ToArray();

            // When no property is left to log, as for DlpSettings, no trace is written at all.
            if (propertyValues.Any())
                _traceSource.Trace(ConfigurationEventIds.TraceConfigurationGroup, configurationGroupType.Name, string.Join(", ", propertyValues));

            return result;
        }
    }
}
