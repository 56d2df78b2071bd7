using System;

namespace Obrabex.Libraries.Transfers
{
    /// <summary>
    /// Raised by IConnection.GetPartInfo to ask for the upload target of one part (no caller reads members yet).
    /// </summary>
    public sealed class GetMultiPartInfoEventArgs : EventArgs
    {
    }
}
