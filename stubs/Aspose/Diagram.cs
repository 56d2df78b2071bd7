// Stand-in for Aspose.Diagram (paid, not served here): Visio drawings cannot be loaded; members exist only so callers compile.
using System.Collections.Generic;
using System.IO;

namespace Aspose.Diagram
{
    public class License : LicenseBase { }
    public enum SaveFileFormat { Pdf }

    public class Diagram
    {
        public Diagram(Stream stream) => throw StandIn.No();
        public List<Page> Pages => throw StandIn.No();
        public void Save(Stream stream, SaveFileFormat format) => throw StandIn.No();
    }

    public class Page { public List<Shape> Shapes => throw StandIn.No(); }
    public class Shape { public Text Text => throw StandIn.No(); }
    public class Text { public TxtCollection Value => throw StandIn.No(); }
    public class TxtCollection { public string Text => throw StandIn.No(); }
}
