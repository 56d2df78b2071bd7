// Stand-in for the paid Aspose libraries (not served here): every load and conversion says it is not supported.
using System;
using System.IO;

namespace Aspose
{
    internal static class StandIn
    {
        internal static NotSupportedException No() =>
            new NotSupportedException("Aspose is not available in this build: this document format cannot be loaded or converted.");
    }

    /// <summary>Base of the per-product License classes: a licence is accepted only as a readable stream.</summary>
    public abstract class LicenseBase
    {
        public void SetLicense(Stream stream)
        {
            if (stream == null) throw new ArgumentNullException(nameof(stream));
        }
    }
}
