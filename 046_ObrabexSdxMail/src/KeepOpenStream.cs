using System.IO;

namespace Obrabex.Sdx.Mail
{
    /// <summary>
    /// A stream wrapper that doesn't close the stream whenthe stream is disposed
    /// </summary>
    public class KeepOpenStream : StreamWrapper
    {
        /// <summary>
        /// Wraps up a stream whose close behaviour will not be respected and will not close the stream when this wrapper is diposed
        /// </summary>
        /// <param name="s">The stream to wrap</param>
        public KeepOpenStream(System.IO.Stream s)
            : base(s, keepOpen: true)
        {
        }
    }
}
