using System;
using System.IO;
using System.Net;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;

namespace Obrabex.Libraries.Transfers
{
    /// <summary>
    /// What the connections share: the location's server and credentials, and the upload of a file's
    /// bytes through one request made by ITransferRequestCreate, asking ITransferProgress after each
    /// buffer whether to stop (a stop aborts the request).
    /// </summary>
    internal abstract class Connection : IConnection
    {
        private const int BufferSize = 64 * 1024;
        protected readonly UploadLocation Location;
        protected readonly ITransferRequestCreate Requests;

        protected Connection(UploadLocation location, ITransferRequestCreate requests)
        {
            Location = location;
            Requests = requests;
        }

        public virtual bool SupportResume => false;

        public virtual bool SupportRename => false;

        public event EventHandler<GetMultiPartInfoEventArgs> GetPartInfo;

        public event EventHandler<CompleteMultiPartEventArgs> CompleteMultiPart;

        /// <summary>No upload location lists its directories here.</summary>
        public string[] GetDirectories(string path) => throw new NotSupportedException("An upload location lists no directories");

        /// <summary>No upload location deletes its files here.</summary>
        public void Delete(string filename) => throw new NotSupportedException("An upload location deletes no files");

        /// <summary>The whole file as one request to the server's URI with the destination name.</summary>
        public virtual void Upload(TransferInfo info, ITransferProgress progress)
        {
            var length = new FileInfo(info.SourceFile).Length;
            if (progress.ShouldCancel(State.Started, length, 0, 0, 0))
            {
                return;
            }
            if (Send(Request(Target(info.DestinationName), UploadMethod), info.SourceFile, length, progress))
            {
                progress.ShouldCancel(State.Complete, length, length, 0, 0);
            }
        }

        protected abstract string UploadMethod { get; }

        protected virtual Uri Target(string name) => new Uri(UploadTemplateExpander.CombineUrl(Location.Server.UriString, name));

        /// <summary>A request for the location: its server's credentials, then what the protocol sets.</summary>
        protected virtual WebRequest Request(Uri uri, string method) => Requests.Create(uri, method, Location.Server.Credentials);

        /// <summary>Sends the file's size bytes; false when the progress asked to stop.</summary>
        private static bool Send(WebRequest request, string file, long size, ITransferProgress progress)
        {
            var cancelled = false;
            request.ContentLength = size;
            using (var source = File.OpenRead(file))
            {
                var buffer = new byte[BufferSize];
                var body = request.GetRequestStream();
                try
                {
                    for (long sent = 0; sent < size && !cancelled;)
                    {
                        var read = source.Read(buffer, 0, (int)Math.Min(buffer.Length, size - sent));
                        if (read <= 0)
                        {
                            throw new EndOfStreamException(file);
                        }
                        body.Write(buffer, 0, read);
                        sent += read;
                        cancelled = progress.ShouldCancel(State.Processing, size, sent, 0, 0);
                    }
                    if (cancelled)
                    {
                        request.Abort();
                    }
                }
                finally
                {
                    // An aborted request's stream refuses to close short of its length.
                    try { body.Dispose(); } catch (Exception) when (cancelled) { }
                }
            }
            if (cancelled)
            {
                return false;
            }
            using (request.GetResponse())
            {
            }
            return true;
        }
    }
}
