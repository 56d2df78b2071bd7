/*
 * Immutable audit event entry: a message, a description and an optional request time that stays
 * null when none is supplied.
 */
using System;

namespace Obrabex.Applications.SdxViewer.Models
{
	internal sealed class AuditEventInfoModel
	{
		public AuditEventInfoModel(string message, string description, DateTime? requestTime)
		{
			Message = message;
			Description = description;
			RequestTime = requestTime;
		}

		public DateTime? RequestTime { get; }
		public string Description { get; }
		public string Message { get; }
	}
}
