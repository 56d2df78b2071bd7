using System;
using System.IO;
using Obrabex.Common.Diagnostics;
using Obrabex.Libraries.Transfers.Logging;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;

namespace Obrabex.Libraries.Transfers
{
    /// <summary>
    /// A multipart location takes the file in parts of TransferInfo.PartSize: for each part the
    /// GetPartInfo handler gives the HTTP target, and CompleteMultiPart follows the last part.
    /// </summary>
    internal sealed class MultipartConnection : HttpConnection
    {
        private readonly ITraceSource<TraceEventIds> _trace;

        public MultipartConnection(UploadLocation location, ITransferRequestCreate requests, ITraceSource<TraceEventIds> trace) : base(location, requests)
        {
            _trace = trace;
        }

        public override void Upload(TransferInfo info, ITransferProgress progress)
        {
            var length = new FileInfo(info.SourceFile).Length;
            if (progress.ShouldCancel(State.Started, length, 0, 0, 0))
            {
                return;
            }
            var partSize = info.PartSize > 0 ? info.PartSize : length;
            var index = 0;
            for (long offset = 0; offset < length || index == 0; offset += partSize, index++)
            {
                var part = new GetMultiPartInfoEventArgs { PartIndex = index, Offset = offset, Size = Math.Min(partSize, length - offset) };
                OnGetPartInfo(part);
                if (part.Uri == null)
                {
                    throw new InvalidOperationException("No upload target was given for part " + index);
                }
                try
                {
                    if (!Send(Request(part.Uri, string.IsNullOrEmpty(part.Method) ? UploadMethod : part.Method), info.SourceFile, part.Offset, part.Size, length, index, progress))
                    {
                        return;
                    }
                }
                catch (Exception)
                {
                    _trace.Trace(TraceEventIds.MultipartConnectionFailedToUploadPart, index);
                    throw;
                }
            }
            OnCompleteMultiPart(new CompleteMultiPartEventArgs { PartCount = index });
            progress.ShouldCancel(State.Complete, length, length, 0, index - 1);
        }
    }
}
