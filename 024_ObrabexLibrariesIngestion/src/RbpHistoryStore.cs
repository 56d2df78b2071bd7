/*
 * Records ingestion start and end times as log entries. Each event formats its time with the
 * sortable "u" pattern, which appends Z without converting to UTC, and adds a semicolon. It then
 * writes the result as UTF-8 bytes to a fresh stream from the log writer.
 */
namespace Obrabex.Libraries.Ingestion
{
    using System.IO;
    using System.Text;
    using Contract;
    using Obrabex.Libraries.IngestionLibrary.Contract;
    using System;
    using System.Globalization;

    public sealed class RbpHistoryStore : IHandleIngestionEvents
    {
        private readonly ILoadLogWriter _writer;

        private const string Deliminator = ";";
        public RbpHistoryStore(ILoadLogWriter writer)
        {
            _writer = writer;
        }
        
        public void ProcessingStarted(DateTime startTime)
        {
            WriteStreamMessage(Encoding.UTF8.GetBytes(startTime.ToString("u", CultureInfo.InvariantCulture) + Deliminator));
        }

        public void ProcessingCompleted(DateTime endTime)
        {
            WriteStreamMessage(Encoding.UTF8.GetBytes(endTime.ToString("u", CultureInfo.InvariantCulture) + Deliminator));
        }

        private void WriteStreamMessage(byte[] toWrite)
        {
            // Each message gets its own stream. The bytes are written to it, it is passed to
            // WriteStream, and the using block disposes it afterwards.
            using (Stream stream = _writer.CreateLogStream())
            {
                stream.Write(toWrite, 0, toWrite.Length);
                _writer.WriteStream(stream);
            }
        }
    }
}
