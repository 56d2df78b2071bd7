/*
 * Immutable diagnostics record of a user account. The constructor rejects a null or empty user id
 * or type and a null expiration wrapper, then copies all seven arguments into get-only properties.
 */
using System;
using Obrabex.Libraries.Core.Functional;

namespace Obrabex.Libraries.HealthCentre.Diagnostics.Models
{
	public sealed class UserAccount
	{
		public UserAccount(string userId, string type, Maybe<DateTime> accountExpirationUtc, string country, string organisationId, string organisationCode, string organisationName)
		{
			if (string.IsNullOrEmpty(userId))
			{
				throw new ArgumentException("'userId' cannot be null or empty.", nameof(userId));
			}
			
			if (string.IsNullOrEmpty(type))
			{
				throw new ArgumentException("'type' cannot be null or empty.", nameof(type));
			}
			
			UserId = userId;
			Type = type;
			// A missing expiry must be carried inside the Maybe value itself, because passing null
			// here throws.
			AccountExpirationUtc = accountExpirationUtc ?? throw new ArgumentNullException(nameof(accountExpirationUtc));
			// Country and the three organisation values are not validated and may be null or
			// empty.
			Country = country;
			OrganisationId = organisationId;
			OrganisationCode = organisationCode;
			OrganisationName = organisationName;
		}

		public string UserId { get; }
		
		public string Type { get; }
		
		public Maybe<DateTime> AccountExpirationUtc { get; }
		
		public string Country { get; }

		public string OrganisationId { get; }

		public string OrganisationCode { get; }

		public string OrganisationName { get; }
	}
}
