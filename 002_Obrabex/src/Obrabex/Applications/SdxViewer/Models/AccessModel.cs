/*
 * Immutable holder for the per-recipient UserInformationModel list that AccessService builds, one
 * entry per recipient.
 */
using System.Collections.Generic;

namespace Obrabex.Applications.SdxViewer.Models
{
	internal sealed class AccessModel
	{
		public IEnumerable<UserInformationModel> AuthorisedUsers { get; }

		public AccessModel(IEnumerable<UserInformationModel> authorisedUsers)
		{
			AuthorisedUsers = authorisedUsers;
		}
	}
}
