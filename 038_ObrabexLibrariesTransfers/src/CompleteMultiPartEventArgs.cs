using System;

namespace Obrabex.Libraries.Transfers
{
    /// <summary>
    /// Raised by IConnection.CompleteMultiPart once all parts are uploaded (no caller reads members yet).
    /// </summary>
    public sealed class CompleteMultiPartEventArgs : EventArgs
    {
    }
}
