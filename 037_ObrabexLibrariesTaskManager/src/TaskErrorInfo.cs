/*
 * Error details kept on a failed task, serialized as the XML attributes errorId and message.
 */
using System;
using System.Xml.Serialization;

namespace Obrabex.Libraries.TaskManager
{
    [Serializable]
    public sealed class TaskErrorInfo
    {
        [XmlAttribute("errorId")]
        public string ErrorId { get; set; }

        [XmlAttribute("message")]
        public string Message { get; set; }
    }
}
