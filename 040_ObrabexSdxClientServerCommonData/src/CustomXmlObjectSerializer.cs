/*
 * Adapts XmlSerializer to the XmlObjectSerializer API for type T, with an optional root element
 * name and namespace. With a root name, serializers are shared from a static cache. Reads
 * deserialize straight from the reader. WriteObjectContent serializes into a memory buffer, then
 * copies the root's attributes and children into an element the caller has already opened.
 * WriteStartObject and WriteEndObject throw, so a caller writing content must open and close that
 * element itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace Obrabex.Sdx.ClientServer.CommonData
{
    public class CustomXmlObjectSerializer<T> : XmlObjectSerializer
    {
        public CustomXmlObjectSerializer() // Default behavior is no namespace
        {
            initialize(null, null);
        }

        public CustomXmlObjectSerializer(XmlQualifiedName qualifiedName)
        {
            if (qualifiedName == null)
            { throw new ArgumentNullException("qualifiedName"); }

            initialize(qualifiedName.Name, qualifiedName.Namespace);
        }

        private void initialize(string rootName, string rootNamespace)
        {
            _rootName = rootName;
            _rootNamespace = rootNamespace ?? string.Empty;

            // With no root name, the serializer uses T's own root mapping and is neither cached
            // nor shared.
            if (_rootName == null) // Default behavior is no namespace
            {
                _serializer = new XmlSerializer(typeof(T));
            }
            else
            {
                XmlRootAttribute root = new XmlRootAttribute()
                {
                    ElementName = _rootName,
                    Namespace = _rootNamespace,
                };

                // For example, name "Item" and namespace "urn:a" give the key "Item|urn:a". The
                // cache is a static field of a generic class, so each closed T has its own
                // dictionary and the key does not need the type.
                string key = _rootName + "|" + _rootNamespace;

                // The lock is needed because the dictionary is shared by every instance for the
                // same T and Dictionary is not thread-safe.
                lock (s_cachedSerializers)
                {
                    if (!s_cachedSerializers.TryGetValue(key, out _serializer))
                    {
                        _serializer = new XmlSerializer(typeof(T), root);
                        s_cachedSerializers[key] = _serializer;
                    }
                }
            }
        }

        public override bool IsStartObject(XmlDictionaryReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            reader.MoveToElement();
            // When a root name is set, both the name and the namespace must match. Otherwise any
            // start element counts.
            if (this._rootName != null)
            {
                return reader.IsStartElement(this._rootName, this._rootNamespace);
            }
            return reader.IsStartElement();
        }

        public override object ReadObject(XmlDictionaryReader reader, bool verifyObjectName)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            return _serializer.Deserialize(reader);
        }

        public override void WriteStartObject(XmlDictionaryWriter writer, object graph)
        {
            throw new NotSupportedException();
        }

        public override void WriteObjectContent(XmlDictionaryWriter writer, object graph)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // The writer must still be inside an open start tag, because attributes are copied
            // onto it next.
            if (writer.WriteState != WriteState.Element)
            {
                throw new ArgumentException(String.Format("WriteState '{0}' is invalid.", writer.WriteState));
            }

            // The buffer is written as UTF-16 and read back, so the serializer's own root element
            // can be stripped from the output.
            using (MemoryStream ms = new MemoryStream())
            using (XmlDictionaryWriter mswriter = XmlDictionaryWriter.CreateTextWriter(ms, System.Text.Encoding.Unicode))
            {
                _serializer.Serialize(mswriter, graph);
                mswriter.Flush();
                ms.Position = 0;

                using (XmlTextReader xmlreader = new XmlTextReader(ms))
                {
                    xmlreader.MoveToContent();
                    writer.WriteAttributes(xmlreader, false);

                    // Read moves past the root start tag. Each WriteNode call copies one child and
                    // advances the reader, until the root's end element is reached.
                    if (xmlreader.Read())
                    {
                        while (xmlreader.NodeType != XmlNodeType.EndElement)
                        {
                            writer.WriteNode(xmlreader, false);
                        }

                        xmlreader.ReadEndElement();
                    }
                }
            }
        }

        public override void WriteEndObject(XmlDictionaryWriter writer)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Unlike WriteObjectContent, this writes the whole element, including the serializer's own
        /// root tag.
        /// </summary>
        public override void WriteObject(XmlDictionaryWriter writer, object graph)
        {
            if (writer == null)
            {
                throw new ArgumentException("writer");
            }

            _serializer.Serialize(writer, graph);
        }

        private XmlSerializer _serializer;
        private string _rootName;
        private string _rootNamespace;

        private static readonly Dictionary<string, XmlSerializer> s_cachedSerializers = new Dictionary<string, XmlSerializer>();
    }
}
