/*
 * Identifier, code and name of an organisation, all required to be non-empty strings and fixed
 * after construction.
 */
using System;

namespace Obrabex.Libraries.HealthCentre.Diagnostics.Models
{
    public sealed class OrganisationInformationData
    {
        /// <summary>
        /// Internal constructor; checks go id, code, name, and the first null or empty value throws
        /// ArgumentException naming it.
        /// </summary>
        internal OrganisationInformationData(string id, string code, string name)
        {
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentException($"'{nameof(id)}' cannot be null or empty.", nameof(id));
            }

            if (string.IsNullOrEmpty(code))
            {
                throw new ArgumentException($"'{nameof(code)}' cannot be null or empty.", nameof(code));
            }

            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException($"'{nameof(name)}' cannot be null or empty.", nameof(name));
            }

            Id = id;
            Code = code;
            Name = name;
        }

        public string Id { get; }

        public string Code { get; }

        public string Name { get; }
    }
}
