/*
 * Read-only wrapper around a sequence of AuditEventInfoModel entries, stored as passed.
 */
using System.Collections.Generic;

namespace Obrabex.Applications.SdxViewer.Models
{
	internal sealed class AuditEventsModel
	{
		public IEnumerable<AuditEventInfoModel> AuditInfoEvents { get; }

		public AuditEventsModel(IEnumerable<AuditEventInfoModel> auditInfoEvents)
		{
			AuditInfoEvents = auditInfoEvents;
		}
	}
}
