/*
 * Serializes progress as a "progress" XML element with "total" and "done" attributes; ToString
 * gives text such as "3 of 10".
 */
using System.Xml.Serialization;

namespace Obrabex.SystemTray
{
    [XmlRoot("progress")]
    public class TaskProgress
    {
        [XmlAttribute("total")]
        public long Total { get; set; }
        [XmlAttribute("done")]
        public long Done { get; set; }

        public override string ToString()
        {
            return string.Format("{0} of {1}", Done, Total);
        }
    }
}
