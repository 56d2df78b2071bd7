namespace Obrabex.Libraries.Ingestion.Contract
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;
    using Models;

    /// <summary>Plans the days still to ingest from the state.</summary>
    public interface IEmailStrategy
    {
        IEnumerable<DateTime> Execute(ProcessingState state);
    }

    /// <summary>Hands out a stream for a history entry and stores it once written.</summary>
    public interface ILoadLogWriter
    {
        Stream CreateLogStream();

        void WriteStream(Stream stream);
    }

    public interface IHandleIngestionProcessEvent
    {
        Task LoadProcessed(IEnumerable<IngestedMail> mails);
    }

    public interface IRbpServer
    {
        Task<bool> SendRbpMessage(IEnumerable<IngestedMail> ingestedMailItems, CancellationToken cancellationToken);
    }
}
