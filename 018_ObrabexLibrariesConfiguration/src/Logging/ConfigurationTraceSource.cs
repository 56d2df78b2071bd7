/*
 * Declares this library's trace source, pairing ConfigurationEventIds with the source name
 * Obrabex.Libraries.Configuration through the DoLogging base.
 */
using Obrabex.Libraries.Diagnostics.Contracts;
using System;

namespace Obrabex.Libraries.Configuration.Logging
{
    public sealed class ConfigurationTraceSource : DoLogging
    {
        public override Type OfType => typeof(ConfigurationEventIds);

        public override string SourceName => "Obrabex.Libraries.Configuration";
    }
}
