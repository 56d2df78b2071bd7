using System;

namespace Obrabex.Libraries.Transfers
{
    /// <summary>
    /// Raised by IConnection.CompleteMultiPart once all parts are uploaded. No connection raises it:
    /// a multipart location is not supported.
    /// </summary>
    public sealed class CompleteMultiPartEventArgs : EventArgs
    {
    }
}
