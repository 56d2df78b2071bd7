/*
 * Pairs the JSON upload listener with a local log file by giving it a SharedWriter on the same
 * file name, created immediately, shared by default and registered for flush-all.
 */
namespace Obrabex.Common.Diagnostics
{
    public class LogzIoAndFileTraceListener : LogzIoTraceListener
    {
        public LogzIoAndFileTraceListener(string fileName) : this(fileName, string.Empty)
        {
        }
        public LogzIoAndFileTraceListener(string fileName, string name) : base(
             new SharedWriter(fileName, SharedWriterOptions.SharedByDefault | SharedWriterOptions.InitImmediately | SharedWriterOptions.RegisterFlushAll),
             fileName, name)
        {
        }
    }
}
