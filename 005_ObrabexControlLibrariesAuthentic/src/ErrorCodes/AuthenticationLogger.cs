/*
 * Describes a logging source to DoLogging: TraceCodes as its code type and the library's source
 * name.
 */
using System;
using Obrabex.Libraries.Diagnostics.Contracts;

namespace Obrabex.ControlLibraries.Authentication.ErrorCodes
{
    public sealed class AuthenticationLogger : DoLogging
    {
		public override Type OfType { get; } = typeof(TraceCodes);

		public override string SourceName { get; } = "Obrabex.ControlLibraries.Authentication";
    }
}
