/*
 * Serializes cache data as XML with one XmlSerializer per T, held statically and shared by all
 * instances.
 */
using System.IO;
using System.Xml.Serialization;

namespace Obrabex.Sdx.Office.Outlook.Internal
{
    public class XmlCacheSerializer<T> : ICacheSerializer<T> where T : class
    {
        private static readonly XmlSerializer s_serializer = new XmlSerializer(typeof(T));

        public T Deserialize(Stream stream)
        {
            // Reads from the stream's current position, which ClientCache leaves just after the
            // expiry bytes.
            return s_serializer.Deserialize(stream) as T;
        }

        public void Serialize(Stream stream, T item)
        {
            s_serializer.Serialize(stream, item);
        }
    }
}
