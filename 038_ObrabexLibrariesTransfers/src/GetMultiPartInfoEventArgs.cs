using System;

namespace Obrabex.Libraries.Transfers
{
    /// <summary>
    /// Raised by IConnection.GetPartInfo to ask for the upload target of one part. No connection raises
    /// it: a multipart location is not supported, as nothing gives a part's address.
    /// </summary>
    public sealed class GetMultiPartInfoEventArgs : EventArgs
    {
    }
}
