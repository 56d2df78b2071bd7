/*
 * Provides a configuration element collection configured by its two type arguments. T's
 * ConfigurationCollectionAttribute supplies the collection type and the add-item element name. The
 * single public TElement property marked as a key ConfigurationProperty supplies each element's
 * key. Both are looked up once per closed generic type in static fields, so a T without the
 * attribute fails when the type is first used. Elements are built with TElement's parameterless
 * constructor and read by position or by key.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Reflection;

namespace Obrabex.Sdx.Server.Utilities
{
    // e.g. ConfigurationElementCollectionEx<ScanQueueElementCollection, ScanQueueElement>
    public class ConfigurationElementCollectionEx<T, TElement> : ConfigurationElementCollection where T : ConfigurationElementCollection where TElement : ConfigurationElement, new()
    {
        static ConfigurationPropertyCollection s_properties = new ConfigurationPropertyCollection();

        // This may throw if T doesn;t have ConfigurationCollectionAttribute
        static ConfigurationCollectionAttribute s_ca = typeof(T).GetCustomAttributes<ConfigurationCollectionAttribute>(false).First();

        // We assume the single property with IsKey == true is the key.
        static string s_keyProperty = typeof(TElement).GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetField).Select(p => new { p, x = p.GetCustomAttributes<ConfigurationPropertyAttribute>(false).FirstOrDefault() }).Where(a => a.x?.IsKey == true).Select(a => a.p.Name).SingleOrDefault();

        protected override ConfigurationPropertyCollection Properties { get { return s_properties; } }

        public override ConfigurationElementCollectionType CollectionType { get { return s_ca.CollectionType; } }
        protected override string ElementName { get { return s_ca.AddItemName; } }

        public TElement this[int index]
        {
            get { return (TElement)BaseGet(index); }
            // When BaseGet finds an element at this index it is removed first, so the new one
            // takes its place instead of shifting it along.
            set
            {
                if (BaseGet(index) != null)
                    BaseRemoveAt(index);
                BaseAdd(index, value);
            }
        }

        public TElement this[string name]
        {
            get { return (TElement)BaseGet(name); }
        }

        protected object GetAttribute(string attrName)
        {
            return base[attrName];
        }


        protected override ConfigurationElement CreateNewElement()
        {
            return new TElement();
        }

        /// <summary>
        /// Reads the key property by name through reflection, e.g. a TElement keyed on Name yields
        /// that element's Name value; with no key property each call returns a fresh Guid instead.
        /// </summary>
        protected override object GetElementKey(ConfigurationElement element)
        {
            if (s_keyProperty == null)
                return Guid.NewGuid();   // not sure how to get a key if target class doesn't have one
            return typeof(TElement).GetProperty(s_keyProperty).GetValue(element, null);
        }

        public virtual void AddNewElement(TElement element)
        {
            BaseAdd(element);
        }

        public override bool IsReadOnly() { return false; }
    }
}
