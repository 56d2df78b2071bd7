/*
 * One configuration setting: a required name and source, plus a value of any type.
 */
using System;

namespace Obrabex.Libraries.HealthCentre.Diagnostics.Models
{
    public sealed class ConfigurationSetting
    {
        public ConfigurationSetting(string name, string source, object value)
        {
            // Name is checked before source, so when both are empty the exception names the name
            // parameter.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException($"'{nameof(name)}' cannot be null or empty.", nameof(name));
            }

            if (string.IsNullOrEmpty(source))
            {
                throw new ArgumentException($"'{nameof(source)}' cannot be null or empty.", nameof(source));
            }

            Name = name;
            Source = source;
            // Value is not checked and may be null.
            Value = value;
        }

        public string Name { get; }

        public string Source { get; }

        public object Value { get; }
    }
}
