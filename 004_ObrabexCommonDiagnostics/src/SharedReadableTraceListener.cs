namespace Obrabex.Common.Diagnostics
{
    /// <summary>
    /// Custom readable trace listener that supported filename writes, and shared file writing
    /// </summary>
    public class SharedReadableTraceListener : ReadableTraceListener
    {
        /// <summary>
        /// Constructs a SharedReadableTraceListener
        /// </summary>
        public SharedReadableTraceListener() : base()
        {
        }

        /// <summary>
        /// Constructs a SharedReadableTraceListener and initializes a SharedWriter (shared by default, initialize
        /// immediately, and automatically flush on process exit). This constructor does not take a Name, so 
        /// the name will be set to an empty string.
        /// </summary>
        public SharedReadableTraceListener(string fileName)
            : base((System.IO.TextWriter)(new SharedWriter(fileName, SharedWriterOptions.SharedByDefault | SharedWriterOptions.InitImmediately | SharedWriterOptions.RegisterFlushAll)), string.Empty)
        {

        }

        /// <summary>
        /// Constructs a SharedReadableTraceListener and initializes a SharedWriter (shared by default, initialize
        /// immediately, and automatically flush on process exit).
        /// </summary>
        public SharedReadableTraceListener(string fileName, string name)
            : base((System.IO.TextWriter)(new SharedWriter(fileName, SharedWriterOptions.SharedByDefault | SharedWriterOptions.InitImmediately | SharedWriterOptions.RegisterFlushAll)), name)

        {

        }

        /// <summary>
        /// Constructs a SharedReadableTraceListener using specified options to initialize a SharedWriter. This constructor does not take 
        /// a Name, so the name will be set to an empty string. 
        /// </summary>
        public SharedReadableTraceListener(string fileName, SharedWriterOptions options)
            : base((System.IO.TextWriter)(new SharedWriter(fileName, options)), string.Empty)
        {

        }

        /// <summary>
        /// Constructs a SharedReadableTraceListener using specified options to initialize a SharedWriter.
        /// </summary>
        public SharedReadableTraceListener(string fileName, string name, SharedWriterOptions options)
            : base((System.IO.TextWriter)(new SharedWriter(fileName, options)), name)
        {

        }
    }
}
