/*
 * Read-only pair of recipient lists. The constructor takes the await list first and the package
 * list second, which is the reverse of the property order, so pass positional arguments carefully.
 */
using System.Collections.Generic;

namespace Obrabex.Applications.SdxViewer.Models
{
	internal sealed class AccessReportsModel
	{
		public IEnumerable<UserInformationModel> AccessPackageRecipients { get; }

		public IEnumerable<UserInformationModel> AccessAwaitRecipients { get; }

		public AccessReportsModel(IEnumerable<UserInformationModel> accessAwaitRecipients, IEnumerable<UserInformationModel> accessPackageRecipients)
		{
			AccessAwaitRecipients = accessAwaitRecipients;
			
			AccessPackageRecipients = accessPackageRecipients;
		}
	}
}
