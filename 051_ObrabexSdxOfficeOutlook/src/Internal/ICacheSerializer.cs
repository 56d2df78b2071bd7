/*
 * Writes one item of type T to a stream and reads it back.
 */
using System.IO;

namespace Obrabex.Sdx.Office.Outlook.Internal
{
    public interface ICacheSerializer<T>
    {
        void Serialize(Stream stream, T item);
        T Deserialize(Stream stream);
    }
}
