using System;
using System.Runtime.InteropServices;

namespace Obrabex.libraries.OutlookDeveloperFramework.Com
{
    /// <summary>Holds a COM object for a using block and releases its runtime callable wrapper on dispose.</summary>
    public sealed class ComObjectWrapper<T> : IDisposable
    {
        public ComObjectWrapper(T resource)
        {
            Resource = resource;
        }

        public T Resource { get; private set; }

        public void Dispose()
        {
            var resource = (object)Resource;
            Resource = default(T);
            if (resource != null && Marshal.IsComObject(resource))
                Marshal.ReleaseComObject(resource);
        }
    }
}
