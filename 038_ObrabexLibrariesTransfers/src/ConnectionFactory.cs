using System;
using Obrabex.Common.Diagnostics;
using Obrabex.Libraries.Transfers.Logging;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;

namespace Obrabex.Libraries.Transfers
{
    /// <summary>
    /// Builds the connection for an upload location's protocol: http(s) or ftp (ftps/ftpes over TLS).
    /// A multipart location is not supported (nothing gives a part's address), nor is sftp.
    /// </summary>
    public sealed class ConnectionFactory : IConnectionFactory
    {
        private readonly ITraceSource<TraceEventIds> _trace;
        private readonly ITransferRequestCreate _requests = new TransferRequestCreate();

        public ConnectionFactory(ITraceSource<TraceEventIds> trace)
        {
            _trace = trace;
        }

        public IConnection Create(UploadLocation location)
        {
            _trace.Trace(TraceEventIds.ConnectionFactoryCreate, location?.Server?.Uri);
            switch (location.Protocol)
            {
                case UploadProtocol.Http:
                case UploadProtocol.Https:
                    return new HttpConnection(location, _requests);
                case UploadProtocol.Ftp:
                case UploadProtocol.Ftps:
                case UploadProtocol.Ftpes:
                    return new FtpConnection(location, _requests);
                default:
                    throw new NotSupportedException("No connection for the upload location " + location.Server);
            }
        }
    }
}
