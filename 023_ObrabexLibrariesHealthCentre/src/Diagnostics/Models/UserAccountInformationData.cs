/*
 * Immutable account record that keeps the expiry as unparsed text and the organisation as a nested
 * object. Only id and type are checked for null or empty.
 */
using System;

namespace Obrabex.Libraries.HealthCentre.Diagnostics.Models
{
	public sealed class UserAccountInformationData
	{
		public UserAccountInformationData(string id, string type, string accountExpirationUtc, string country, OrganisationInformationData organisation)
		{
			if (string.IsNullOrEmpty(id))
			{
				throw new ArgumentException("'id' cannot be null or empty.", nameof(id));
			}
			
			if (string.IsNullOrEmpty(type))
			{
				throw new ArgumentException("'type' cannot be null or empty.", nameof(type));
			}
			
			Id = id;
			Type = type;
			// Stored as given with no parsing, so null or malformed text is accepted, as are a
			// null country and a null organisation.
			AccountExpirationUtc = accountExpirationUtc;
			Country = country;
			Organisation = organisation;
		}

		public string Id { get; }
		
		public string Type { get; }
		
		public string AccountExpirationUtc { get; }
		
		public string Country { get; }
		
		public OrganisationInformationData Organisation { get; }
	}
}
