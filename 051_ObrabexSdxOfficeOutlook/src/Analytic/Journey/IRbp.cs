/*
 * Defines a response-kind enum and the analytics contracts for calls: one object holds an opinion
 * context id and a list of per-call records, each carrying risk level, tags, elapsed time,
 * success, opinion id and any failure reason or exception.
 */
using Obrabex.Sdx.Rbp.Client.Models;
using System;
using System.Collections.Generic;

namespace Obrabex.Sdx.Office.Outlook.Analytic.Journey
{
	public enum ResponseType
	{
		Forward,
		Reply,
		ReplyAll
	}
	internal interface IRbpAnalytics
	{
		string OpinionContextId { get; }
		IList<IRbpCallAnalytics> RbpCalls { get; }

		void AddRbpCall(RbpCallAnalytics rbpCallAnalytics);
	}

	internal interface IRbpCallAnalytics
	{
		OpinionRiskLevel RiskLevel { get; set; }
		ICollection<OpinionTag> Tags { get; set; }
		long Elapsed { get; set; }
		bool Succeeded { get; set; }
		string OpinionId { get; set; }
		string FailureReason { get; set; }
		Exception Exception { get; set; }
	}
}
