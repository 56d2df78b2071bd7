/*
 * Builds the access list for a package. It fetches media info with the core, recipient, receipt
 * and classification-policy components, then pairs each recipient with the first receipt that
 * matches it.
 */
using Obrabex.Applications.SdxViewer.Models;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Libraries.SessionRequirements;
using System.Collections.Generic;
using System.Linq;

namespace Obrabex.Applications.SdxViewer.Services
{
	internal sealed class AccessService : IAccessService
	{
		private readonly IRequireMediaInformation _requireMediaInformation;

		public AccessService(IRequireMediaInformation requireMediaInformation)
		{
			_requireMediaInformation = requireMediaInformation;
		}

		public AccessModel AccessModel(MediaId mediaId)
		{
			var mediaInfoComponents = MediaInfoComponents.MEDIA_INFO_CORE |
		                              MediaInfoComponents.MEDIA_INFO_RECIPIENTS |
		                              MediaInfoComponents.MEDIA_INFO_RECEIPTS |
		                              MediaInfoComponents.MEDIA_INFO_CLASSIFICATION_POLICY;

			var mediaInfo = _requireMediaInformation.ProvideMediaInfo(mediaId, mediaInfoComponents);

			var accessInfo = new List<UserInformationModel>();
			foreach (var recipientInfo in mediaInfo.Properties.RecipientList)
			{
				// Receipts may be null or may lack a matching entry; either way receipt is null
				// and the row keeps only the display name. Example: three recipients with one
				// matching receipt give one full row and two name-only rows.
				var receipt = mediaInfo.Receipts?.FirstOrDefault(x => Utilities.IsReceiptFor(x, recipientInfo));

				accessInfo.Add( new UserInformationModel(recipientInfo.DisplayName, receipt?.UserInfo.EmailAddress, receipt?.LastAccessUtc, receipt?.FirstAccessUtc));
			}

			return new AccessModel(accessInfo);
		}
	}
}
