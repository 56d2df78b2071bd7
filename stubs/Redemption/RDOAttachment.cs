// Stand-in for Redemption's RDOAttachment (not served here): the data of an Outlook attachment, read from its
// PR_ATTACH_DATA_BIN property (or, failing that, saved to a temporary file), offered as a COM IStream; an embedded
// item also comes back as an RDOMail over the same bytes.
using System;
using System.IO;

namespace Redemption
{
    public class RDOAttachment
    {
        private const string PrAttachDataBin = "http://schemas.microsoft.com/mapi/proptag/0x37010102";
        private readonly byte[] _data;

        public RDOAttachment(string fileName, byte[] data, bool embeddedMessage)
        {
            FileName = fileName;
            _data = data ?? new byte[0];
            EmbeddedMsg = embeddedMessage ? new RDOMail(_data) : null;
        }

        public string FileName { get; }

        /// <summary>A fresh IStream over the attachment data.</summary>
        public object AsStream => new ComStream(new MemoryStream(_data, false));

        public RDOMail EmbeddedMsg { get; }

        internal static RDOAttachment FromOutlook(object attachment)
        {
            byte[] data = null;
            try
            {
                data = ComProps.Invoke(ComProps.Get(attachment, "PropertyAccessor"), "GetProperty", PrAttachDataBin) as byte[];
            }
            catch (Exception)
            {
            }

            if (data == null)
            {
                var temp = Path.GetTempFileName();
                try
                {
                    ComProps.Invoke(attachment, "SaveAsFile", temp);
                    data = File.ReadAllBytes(temp);
                }
                finally
                {
                    File.Delete(temp);
                }
            }

            var type = Convert.ToString(ComProps.Get(attachment, "Type"));
            return new RDOAttachment(ComProps.Get(attachment, "FileName") as string, data, type == "olEmbeddeditem");
        }
    }
}
