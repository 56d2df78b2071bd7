/*
 * Reads label records from a ZIP-based document's docMetadata/LabelInfo.xml and turns them into
 * flat metadata pairs. TryFromStream probes the stream without moving its position and returns
 * null when the entry is absent or unreadable. GetMetadata then walks each label element and emits
 * one pair per attribute, keyed by label id and attribute name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Obrabex.Sdx.DocumentFormat.Formats
{
    internal class MsipLabels
    {
        private readonly XDocument _labelInfo;

        private MsipLabels(XDocument labelInfo)
        {
            _labelInfo = labelInfo;
        }

        /// <summary>
        /// Emits nothing unless the root element is labelList; namespaces play no part because only
        /// local names are compared.
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> GetMetadata()
        {
            if (_labelInfo.Root?.Name.LocalName == "labelList")
            {
                foreach (var labelXml in _labelInfo.Root.Elements().Where(x => x.Name.LocalName == "label"))
                {
                    // A missing id attribute gives null here, which becomes an empty segment in
                    // every key for that label.
                    var id = (string)labelXml.Attribute("id");
                    // As label IDs are generally Guids normalise them for consistency
                    if (Guid.TryParse(id, out var gl))
                    {
                        id = gl.ToString();
                    }

                    foreach (var attr in labelXml.Attributes())
                    {
                        if (attr.Name != "id")
                        {
                            var attrName = attr.Name.LocalName;
                            // Names starting with a lower-case letter are capitalised, so
                            // "enabled" becomes "Enabled"; the switch below and the keys then
                            // share one spelling.
                            if (Regex.IsMatch(attrName,"^[a-z]"))
                            {
                                attrName = char.ToUpperInvariant(attrName[0]) + attrName.Substring(1);
                            }
                            var attrValue = attr.Value;
                            switch (attrName)
                            {
                                case "SiteId":
                                    if (Guid.TryParse(attrValue, out var g))
                                    {
                                        // As site IDs are generally Guids normalise them for consistency
                                        attrValue = g.ToString();
                                    }
                                    break;
                                case "Removed":
                                case "Enabled":
                                    // Both "-1" and "1" map to "true" and "0" maps to "false"; any
                                    // other value passes through unchanged.
                                    switch (attrValue)
                                    {
                                        case "-1":
                                            attrValue = "true";
                                            break;
                                        case "1":
                                            attrValue = "true";
                                            break;
                                        case "0":
                                            attrValue = "false";
                                            break;
                                    }
                                    break;
                            }

                            // For example, enabled="1" on a label with id L yields the key
                            // "MSIP_Label_L_Enabled" with the value "true".
                            yield return new KeyValuePair<string, string>("MSIP_Label_" + id + "_" + attrName, attrValue);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The stream must support seeking, because its position is read first and restored in
        /// finally on every path, success included.
        /// </summary>
        public static MsipLabels TryFromStream(Stream stream)
        {
            var pos = stream.Position;

            try
            {
                // Input that does not start with the ZIP signature bytes "PK" is rejected before a
                // ZipArchive is built.
                if (stream.ReadByte() != 'P' || stream.ReadByte() != 'K')
                    return null;
                // leaveOpen is true so disposing the archive does not close the caller's stream.
                using (var z = new ZipArchive(stream, ZipArchiveMode.Read, true))
                {
                    var e = z.Entries.FirstOrDefault(x =>
                        x.FullName.Equals("docMetadata/LabelInfo.xml", StringComparison.OrdinalIgnoreCase));
                    if (e != null)
                    {
                        // XDocument.Load reads the whole entry before the archive is disposed, so
                        // the returned object no longer needs the stream.
                        return new MsipLabels(XDocument.Load(e.Open()));
                    }
                }
            }
            catch
            {
                //Ignore
            }
            finally
            {
                stream.Position = pos;
            }
            return null;
        }
    }
}
