/*
 * Immutable implementation of IPackagePropertiesModel whose values are set once in the
 * constructor.
 */
using System.Collections.Generic;
using Obrabex.Libraries.DemProcessor.Factories;

namespace Obrabex.Libraries.DemProcessor.Models
{
	public sealed class PackagePropertiesModel : IPackagePropertiesModel
	{
		public string EmailBody { get; }
		public string SecurityLabelId { get; }
		public string Subject { get; }
		public string From { get; }
		public bool HasRestrictions { get; }
		public IEnumerable<string> Recipients { get; }
		public RecipientExpansionState RecipientExpansion { get; }
		public bool IsLargeFileAttachment { get; }
		public IEnumerable<string> PersistentTags { get; }

		/// <summary>
		/// The parameter order differs from the property order: emailBody comes eighth, after
		/// isLargeFileAttachment. Arguments are not null-checked, and the collections are stored by
		/// reference, so later changes to them show through.
		/// </summary>
		public PackagePropertiesModel(string securityLabelId, string subject, string from, bool hasRestrictions, IEnumerable<string> recipients, RecipientExpansionState recipientExpansion, bool isLargeFileAttachment, string emailBody, IEnumerable<string> persistentTags)
		{
			SecurityLabelId = securityLabelId;
			Subject = subject;
			From = from;
			HasRestrictions = hasRestrictions;
			Recipients = recipients;
			RecipientExpansion = recipientExpansion;
			IsLargeFileAttachment = isLargeFileAttachment;
			EmailBody = emailBody;
			PersistentTags = persistentTags;
		}
	}
}
