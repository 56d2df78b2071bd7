// Stand-in for Redemption's RDOMail / RDORecipient / IImportExport / rdoSaveAsType (not served here): an in-memory
// message. SaveAs writes the saved source bytes when the message came from an attachment, else an RFC 822 text
// rendering (not the binary MSG format) to a file path, a Stream or a COM IStream.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using IStream = System.Runtime.InteropServices.ComTypes.IStream;

namespace Redemption
{
    public enum rdoSaveAsType
    {
        olMSG,
        olRDOMSG,
    }

    public interface IImportExport
    {
        void SaveAs(object Path, rdoSaveAsType Type);
    }

    public class RDORecipient
    {
        public string Name { get; set; }

        public string SMTPAddress { get; set; }

        /// <summary>MAPI recipient type: 1 To, 2 Cc, 3 Bcc.</summary>
        public int Type { get; set; }
    }

    public class RDOFields
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public object this[string name]
        {
            get => _values.TryGetValue(name, out var value) ? value : null;
            set => _values[name] = value;
        }
    }

    public class RDOMail : IImportExport
    {
        private readonly byte[] _source;

        public RDOMail()
        {
        }

        internal RDOMail(byte[] source)
        {
            _source = source;
        }

        public string EntryID { get; set; }

        public string Subject { get; set; }

        public string Body { get; set; }

        public List<RDORecipient> Recipients { get; } = new List<RDORecipient>();

        /// <summary>MAPI properties by DASL name (e.g. http://schemas.microsoft.com/mapi/proptag/0x1035001F); null when unset.</summary>
        public RDOFields Fields { get; } = new RDOFields();

        public void SaveAs(object Path, rdoSaveAsType Type)
        {
            var bytes = _source ?? Encoding.UTF8.GetBytes(Render());
            switch (Path)
            {
                case string path:
                    File.WriteAllBytes(path, bytes);
                    break;
                case Stream stream:
                    stream.Write(bytes, 0, bytes.Length);
                    break;
                case IStream comStream:
                    comStream.Write(bytes, bytes.Length, IntPtr.Zero);
                    break;
                default:
                    throw new ArgumentException("SaveAs takes a file path, a Stream or an IStream.", nameof(Path));
            }
        }

        private string Render()
        {
            var text = new StringBuilder();
            foreach (var kind in new[] { (1, "To"), (2, "Cc"), (3, "Bcc") })
            {
                var list = Recipients.FindAll(r => r.Type == kind.Item1).ConvertAll(r => string.IsNullOrEmpty(r.Name) ? r.SMTPAddress : $"\"{r.Name}\" <{r.SMTPAddress}>");
                if (list.Count > 0)
                {
                    text.Append(kind.Item2).Append(": ").Append(string.Join(", ", list)).Append("\r\n");
                }
            }

            text.Append("Subject: ").Append(Subject).Append("\r\n");
            return text.Append("Content-Type: text/plain; charset=utf-8\r\n\r\n").Append(Body).ToString();
        }
    }
}
