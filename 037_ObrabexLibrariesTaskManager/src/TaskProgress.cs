/*
 * Progress record set through SetProgress. Percentage is -1 when none was given, and Data holds
 * optional caller-defined bytes.
 */
using System;
using System.Xml.Serialization;

namespace Obrabex.Libraries.TaskManager
{
    [Serializable]
    public sealed class TaskProgress
    {
        [XmlAttribute("id")]
        public Guid TaskId { get; set; }

        [XmlElement("message")]
        public string Message { get; set; }

        [XmlAttribute("percentage")]
        public double Percentage { get; set; }

        [XmlElement("data")]
        public byte[] Data { get; set; }
    }
}
