/*
 * Declares a connection contract for uploading a transfer with progress callbacks, listing
 * directories, deleting files, reporting resume and rename support, and raising multi-part upload
 * events.
 */
using System;

namespace Obrabex.Libraries.Transfers
{
    public interface IConnection
    {
        void Upload(TransferInfo info, ITransferProgress progress);

        string[] GetDirectories(string path);

        void Delete(string filename);

        bool SupportResume { get; }

        bool SupportRename { get; }

        event EventHandler<GetMultiPartInfoEventArgs> GetPartInfo;

        event EventHandler<CompleteMultiPartEventArgs> CompleteMultiPart;
    }
}
