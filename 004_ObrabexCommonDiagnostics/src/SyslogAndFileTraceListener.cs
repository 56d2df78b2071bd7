/*
 * Builds a syslog trace listener that also writes to the named file, through a shared writer that
 * is created at once and registered for flush-all.
 */
using Obrabex.Common.Diagnostics;
using System;

namespace Obrabex.Common.Diagnostics
{
    public class SyslogAndFileTraceListener : SyslogTraceListener
    {
        /// <summary>
        /// Uses an empty string as the listener name.
        /// </summary>
        public SyslogAndFileTraceListener(string fileName)
            : this(fileName, String.Empty)
        {
        }

        public SyslogAndFileTraceListener(string fileName, string name)
            : base(new SharedWriter(fileName, SharedWriterOptions.SharedByDefault | SharedWriterOptions.InitImmediately | SharedWriterOptions.RegisterFlushAll),
            fileName, name)
        {
        }
    }
}
