using System;

namespace Obrabex.Libraries.Transfers
{
    /// <summary>
    /// Raised by IConnection.CompleteMultiPart once all parts are uploaded.
    /// </summary>
    public sealed class CompleteMultiPartEventArgs : EventArgs
    {
        public int PartCount { get; set; }
    }
}
