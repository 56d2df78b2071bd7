/*
 * One configuration setting with its group folded in, the element type that
 * ConfigurationSettingsInformationData holds; name, group and source are required.
 */
using System;

namespace Obrabex.Libraries.HealthCentre.Diagnostics.Models
{
    public sealed class ConfigurationSettingData
    {
        public ConfigurationSettingData(string name, string group, string source, object value)
        {
            // Checks run in the order name, group, source, and the first null or empty one throws.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException($"'{nameof(name)}' cannot be null or empty.", nameof(name));
            }

            if (string.IsNullOrEmpty(group))
            {
                throw new ArgumentException($"'{nameof(group)}' cannot be null or empty.", nameof(group));
            }

            if (string.IsNullOrEmpty(source))
            {
                throw new ArgumentException($"'{nameof(source)}' cannot be null or empty.", nameof(source));
            }

            Name = name;
            Group = group;
            Source = source;
            // Value alone is unchecked and may be null.
            Value = value;
        }

        public string Name { get; }

        public string Group { get; }

        public string Source { get; }

        public object Value { get; }
    }
}
