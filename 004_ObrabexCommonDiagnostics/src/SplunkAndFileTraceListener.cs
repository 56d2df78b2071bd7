/*
 * Splunk trace listener whose base writer is a SharedWriter opened on the same file name, created
 * shared, initialized immediately and registered for flush-all.
 */
namespace Obrabex.Common.Diagnostics
{
    public class SplunkAndFileTraceListener : SplunkTraceListener
    {
        public SplunkAndFileTraceListener(string fileName) : this(fileName, string.Empty) { }
        public SplunkAndFileTraceListener(string fileName, string name) :
            base(new SharedWriter(fileName, SharedWriterOptions.SharedByDefault| SharedWriterOptions.InitImmediately | SharedWriterOptions.RegisterFlushAll), fileName, name) { }
    }
}
