/*
 * Logging descriptor that ties the EventIds enum to the processor's trace source name.
 */
using System;
using Obrabex.Libraries.Diagnostics.Contracts;

namespace Obrabex.Libraries.DemProcessor.Logging
{
	public sealed class DemProcessorTraceLogger : DoLogging
	{
		public override Type OfType
		{
			get { return typeof(EventIds); }
		}

		public override string SourceName
		{
			get { return "Obrabex.Libraries.DemProcessor"; }
		}
	}
}
