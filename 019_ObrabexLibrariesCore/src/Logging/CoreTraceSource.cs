/*
 * Identifies the core trace source to its base class by event enum and source name, the same name
 * AddCore uses.
 */
using Autofac;
using Obrabex.Libraries.Diagnostics.Contracts;
using Obrabex.Libraries.Diagnostics.Logging;
using System;

namespace Obrabex.Libraries.Core.Logging
{
	public sealed class CoreTraceSource : DoLogging
    {
        public override Type OfType { get; } = typeof(CoreEventIds);

        public override string SourceName { get; } = "Obrabex.Libraries.Core";
	}
}
