using System;

namespace Obrabex.Libraries.Transfers
{
    /// <summary>
    /// Raised by IConnection.GetPartInfo to ask for the upload target of one part: the handler sets
    /// Uri (and Method, PUT when left empty) for the part at Offset, Size bytes long.
    /// </summary>
    public sealed class GetMultiPartInfoEventArgs : EventArgs
    {
        public int PartIndex { get; set; }

        public long Offset { get; set; }

        public long Size { get; set; }

        public Uri Uri { get; set; }

        public string Method { get; set; }
    }
}
