/*
 * Immutable recipient entry; AccessService leaves the email and access times null when no receipt
 * matches. The constructor takes lastAccess before firstAccess, the opposite of the property
 * order.
 */
using System;

namespace Obrabex.Applications.SdxViewer.Models
{
	internal sealed class UserInformationModel
	{
		public string DisplayName { get; }

		public string Email { get; }

		public DateTime? FirstAccess { get; }

		public DateTime? LastAccess { get; }

		public UserInformationModel(string displayName, string email, DateTime? lastAccess, DateTime? firstAccess)
		{
			DisplayName = displayName;
			Email = email;
			LastAccess = lastAccess;
			FirstAccess = firstAccess;
		}
	}
}
