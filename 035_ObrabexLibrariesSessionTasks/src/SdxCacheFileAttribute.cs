using System;

namespace Obrabex.Libraries.SessionTasks
{
    /// <summary>
    ///  Exposes the file name of a cache with an attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    internal class SdxCacheFileAttribute : System.Attribute
    {
        /// <summary>
        /// Get the name of the cache
        /// </summary>
        public string Name { get; }
        /// <summary>
        /// true if the cache should be write-protected and file protected
        /// </summary>
        public bool Secure { get; set; } = true;


        /// <summary>
        /// The constructor with a name.
        /// </summary>
        public SdxCacheFileAttribute(string name)
        {
            Name = name;
        }

    }
}
