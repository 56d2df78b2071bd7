/*
 * Registry switch entry with its name, value, location and whether it was expected.
 */
using System;

namespace Obrabex.Libraries.HealthCentre.Diagnostics.Models
{
    public sealed class SwitchRegistryKeyData
    {
        public SwitchRegistryKeyData(string name, string value, string location, bool expected)
        {
            // Only the name is required; value and location may be null or empty.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException($"'{nameof(name)}' cannot be null or empty.", nameof(name));
            }

            Name = name;
            Value = value;
            Location = location;
            Expected = expected;
        }

        public string Name { get; }

        public string Value { get; }

        public string Location { get; }

        public bool Expected { get; }
    }
}
