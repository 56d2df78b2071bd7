/*
 * A TextWriter that stores the prefix given at construction and reports UTF-16 (Encoding.Unicode)
 * as its encoding.
 */
using System.IO;
using System.Text;

namespace Obrabex.Sdx.Common
{
    public class DebugWriter : TextWriter
    {
        private readonly string _prefix;

        public DebugWriter(string prefix)
        {
            _prefix = prefix;
        }

        public override void WriteLine(string value)
        {
        }

        public override Encoding Encoding
        {
            get { return Encoding.Unicode; }
        }
    }
}
