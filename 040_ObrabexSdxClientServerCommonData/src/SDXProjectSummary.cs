/*
 * Holds file count, folder count and total uncompressed size for a container, and round-trips them
 * as compact UTF-8 XML. FromContainer computes the counts by walking the container tree. ToArray
 * writes them out and Load reads them back, falling back to an empty summary when the data cannot
 * be read. ToString and FormatSize render sizes in binary units.
 */
using Obrabex.Sdx.Container;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Obrabex.Sdx.ClientServer.CommonData
{
    [Serializable]
    public class SDXProjectSummary
    {
        /// <summary>
        /// Shared by ToArray: XML is written without indentation and with UTF-8 but no byte order
        /// mark.
        /// </summary>
        private static XmlWriterSettings s_settings = new XmlWriterSettings
        {
            Indent = false,
            NewLineOnAttributes = false,
            NewLineHandling = NewLineHandling.Entitize,
            Encoding = new System.Text.UTF8Encoding(false)
        };

        public long FileCount;
        public long FolderCount;
        public long TotalSize;

        public bool HasContents
        {
            get
            {
                return FileCount > 0 || FolderCount > 0;
            }
        }

        /// <summary>
        /// Any failure, including null data or XML that does not match, yields an empty summary
        /// instead of an exception. Callers cannot tell corrupt data from an empty container.
        /// </summary>
        public static SDXProjectSummary Load(byte[] data)
        {
            MemoryStream stm = null;
            var ser = new XmlSerializer(typeof(SDXProjectSummary));

            try
            {
                stm = new MemoryStream(data, false);

                return (SDXProjectSummary)ser.Deserialize(stm);
            }
            catch (Exception)
            {
                return new SDXProjectSummary();
            }
            finally
            {
                if (stm != null)
                    stm.Close();
            }
        }

        public override string ToString()
        {
            return string.Format("{0} in {1} file(s)", GetFormattedByteSize(TotalSize), FileCount);
        }

        private static string GetFormattedByteSize(long size)
        {
            return FormatSize(size);
        }

        /// <summary>
        /// Divides by 1024 per unit and shows one decimal in the current culture's number format.
        /// For example, 1536 becomes "1.5KB" and 3 * 1024 * 1024 becomes "3.0MB". Anything under
        /// 1024, negatives included, is shown in bytes. Values stop at GB.
        /// </summary>
        public static string FormatSize(long fileSize)
        {
            if (fileSize < 1024)
                return fileSize.ToString() + " bytes";

            var kb = (double)fileSize / 1024;

            if (kb < 1024)
                return kb.ToString("N1") + "KB";

            kb = kb / 1024;
            if (kb < 1024)
                return kb.ToString("N1") + "MB";

            kb = kb / 1024;
            return kb.ToString("N1") + "GB";
        }

        public byte[] ToArray()
        {
            var ser = new XmlSerializer(typeof(SDXProjectSummary));

            using (var ms = new MemoryStream())
            {
                using (var xmlw = XmlWriter.Create(ms, s_settings))
                    ser.Serialize(xmlw, this);

                return ms.ToArray();
            }
        }

        /// <summary>
        /// At most maxNodes entries are visited, so larger trees give partial counts. Any node
        /// whose ToFile returns null is counted as a folder.
        /// </summary>
        public static SDXProjectSummary FromContainer(IContainer container, int maxNodes = 1048576)
        {
            if (container == null)
                throw new ArgumentNullException(nameof(container));

            var summary = new SDXProjectSummary();

            foreach (var node in container.Root.EntriesRecursive.Take(maxNodes))
            {
                var file = node.ToFile();

                if (file != null)
                {
                    summary.FileCount++;
                    // A file with no known uncompressed length adds 0 to the total.
                    summary.TotalSize += file.LengthUncompressed.GetValueOrDefault();
                }
                else
                    summary.FolderCount++;
            }

            return summary;
        }
    }
}
