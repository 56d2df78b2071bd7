/*
 * Registry value described by location, name, kind and data, used for both the expected and the
 * actual side of a resiliency key check.
 */
using System;

namespace Obrabex.Libraries.HealthCentre.Diagnostics.Models
{
    public sealed class ResiliencyKeyData
    {
        /// <summary>
        /// The three strings are checked in the order location, name, kind, and each must be
        /// non-empty.
        /// </summary>
        internal ResiliencyKeyData(string location, string name, string kind, object data)
        {
            if (string.IsNullOrEmpty(location))
            {
                throw new ArgumentException($"'{nameof(location)}' cannot be null or empty.", nameof(location));
            }

            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException($"'{nameof(name)}' cannot be null or empty.", nameof(name));
            }

            if (string.IsNullOrEmpty(kind))
            {
                throw new ArgumentException($"'{nameof(kind)}' cannot be null or empty.", nameof(kind));
            }

            Location = location;
            Name = name;
            Kind = kind;
            // Data, unlike the Value of a configuration setting, must not be null.
            Data = data ?? throw new ArgumentNullException(nameof(data));
        }

        public string Location { get; }

        public string Name { get; }

        public string Kind { get; }

        public object Data { get; }
    }
}
