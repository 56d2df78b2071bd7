/*
 * Provides one shared instance that hands out XmlSerializers for BaseTask, each with a given task
 * type as an extra known type. Each serializer is cached by the type's simple Name, so it is
 * constructed only once per name.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Obrabex.Libraries.TaskManager;

namespace Obrabex.Sdx.Office.Outlook.Serializers
{
    sealed class ObrabexTaskSerializer : IObrabexSerializer
    {
        private static readonly ObrabexTaskSerializer Serializer = new ObrabexTaskSerializer();

        private readonly Dictionary<string, XmlSerializer> _serializerCache;

        private ObrabexTaskSerializer()
        {
            _serializerCache = new Dictionary<string, XmlSerializer>();
        }

        public static IObrabexSerializer Create()
        {
            return Serializer;
        }

        public XmlSerializer Load<T>()
        {
            // The cache is keyed by Name alone, so two task types with the same simple name in
            // different namespaces get the same serializer.
            if (!_serializerCache.ContainsKey(typeof(T).Name))
            {
                _serializerCache.Add(typeof(T).Name,
                   new XmlSerializer(typeof(BaseTask), new[] { typeof(T) }));
            }
            return _serializerCache[typeof(T).Name];
        }
    }
}
