/*
 * XML shapes for upload caching. UploadFilenames serializes as an uploadFilenames element with
 * filename and tempFilename attributes.
 */
using System;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;

namespace Obrabex.Sdx.Common
{
    [Serializable]
    [System.Xml.Serialization.XmlRootAttribute("uploadFilenames")]
    public class UploadFilenames
    {
        [System.Xml.Serialization.XmlAttribute("filename")]
        public string Filename { get; set; }

        [System.Xml.Serialization.XmlAttribute("tempFilename")]
        public string TempFilename { get; set; }
    }

    public class UploadPartCache
    {
        /// <summary>
        /// Serializes as a parts element with one part child for each array entry.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItemAttribute("part")]
        [System.Xml.Serialization.XmlArrayAttribute("parts")]
        public UploadPart[] Parts
        {
            get { return _parts; }
            set { _parts = value; }
        }

        private UploadPart[] _parts;
    }
}
