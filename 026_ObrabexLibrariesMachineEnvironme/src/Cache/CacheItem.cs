/*
 * Pairs an optional payload of type T with the UPN and name it belongs to; only Item can change
 * after construction.
 */
namespace Obrabex.Libraries.MachineEnvironments.Cache
{
    public class CacheItem<T>
    {
        public CacheItem(string upn, string name)
        {
            Upn = upn;
            Name = name;
        }

        public CacheItem(string upn, string name, T item) : this(upn, name)
        {
            Item = item;
        }

        public T Item { get; set; }

        public string Upn { get;  }

        public string Name { get;  }
    }
}
