/*
 * Keeps cached keys in memory and moves them to and from XML one CachedKey element at a time. Keys
 * read from XML are marked persistent, and only persistent keys are written back. Keys that are
 * not valid are dropped on load and, on lookup, disposed and removed. Adding, replacing and
 * removing keys runs through the base collection, so Changed fires unless events are suppressed.
 * One static lock is shared by every instance.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Obrabex.Common.Crypto;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;

namespace Obrabex.Libraries.SessionTasks
{
    /// <summary>
    /// A collection of keys
    /// </summary>
    [XmlRoot("KeyManager")]
    [SdxCacheFile("keycache", Secure=true)]
    public class KeyCollection : CacheCollection<CachedKey>, IXmlSerializable
    {
        // static serializer for function
        private static readonly XmlSerializer _keySerializer = new XmlSerializer(typeof(CachedKey));

        // static lock for function
        private static object _lock = new object();

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // Loading raises no Changed per key; the flag is set back to false at the end, not to
            // its earlier value.
            SupressChangeEvents = true;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name.Equals("key") || reader.Name.Equals("CachedKey"))
                    {
                        // Deserialize consumes a whole element and moves the reader on, so this
                        // loop reads sibling keys until the parent's end element or end of input.
                        do
                        {
                            CachedKey key = (CachedKey)_keySerializer.Deserialize(reader);

                            if (key != null && key.IsValid)
                            {
                                // Keys loaded from storage count as persistent, so WriteXml writes
                                // them out again.
                                key.IsPersistent = true;
                                Add(key);
                            }
                        } while (reader.NodeType != XmlNodeType.EndElement && !reader.EOF);
                    }
                }
            }

            SupressChangeEvents = false;
        }


        public void WriteXml(XmlWriter writer)
        {
            foreach (
                CachedKey key in this
                )
            {
                // Keys that are not persistent stay in memory only.
                if (key.IsPersistent)
                    _keySerializer.Serialize(writer, key);
            }
        }


        public void Add(KeyIdentifier keyIdentifier, Secret key, MediaAccessInfo info)
        {
            // Any entry with the same identifier is removed first, so adding twice replaces the
            // key.
            Remove(keyIdentifier);

            CachedKey cacheKey = new CachedKey(keyIdentifier, key);
            // With null info the key carries only its identifier and secret.
            if (info != null)
            {
                cacheKey.CreatorInfo = info.CreatorInfo;
                cacheKey.Description = info.Description;
                cacheKey.RestrictionList = info.RestrictionList;
                cacheKey.Sensitivity = info.Sensitivity;
                cacheKey.MediaId = info.Id;
                cacheKey.DirectoryHash = info.DirectoryHash;
                cacheKey.UserInfo = info.UserInfo;
            }

            lock (_lock)
            {
                Add(cacheKey);
            }
        }

        public CachedKey GetKey(KeyIdentifier id)
        {
            lock (_lock)
            {
                var key = Find(x => x.Id.Equals(id));
                // A key that is no longer valid is disposed, removed and reported as null.
                if (key != null && !key.IsValid)
                {
                    key.Dispose();
                    Remove(key);
                    key = null;
                }
                return key;
            }
        }

        public void Remove(KeyIdentifier id)
        {
            lock (_lock)
            {
                CachedKey key = Find(x => x.Id.Equals(id));
                if (key != null)
                    Remove(key);
            }
        }

        public void SetRestrictions(KeyIdentifier kid, KeyRestrictions keyRestrictions, bool? isPersistent)
        {
            CachedKey key = GetKey(kid);
            if (key != null)
            {
                key.Restrictions = keyRestrictions;
                if (isPersistent.HasValue)
                    key.IsPersistent = isPersistent.Value;
                // Changing restrictions does not go through the collection, so Changed is raised
                // here.
                OnChanged();
            }
        }
    }
}
