/*
 * Read-only view of the message properties that ParametersConfigurationFactory copies into
 * selection parameters.
 */
using System.Collections.Generic;
using Obrabex.Libraries.DemProcessor.Factories;

namespace Obrabex.Libraries.DemProcessor.Models
{
	public interface IPackagePropertiesModel
	{
		string EmailBody { get; }
		string SecurityLabelId { get; }
		string Subject { get; }
		string From { get; }
		bool HasRestrictions { get; }
		IEnumerable<string> Recipients { get; }
		RecipientExpansionState RecipientExpansion  { get; }
		bool IsLargeFileAttachment { get; }
		IEnumerable<string> PersistentTags { get; }
	}
}
