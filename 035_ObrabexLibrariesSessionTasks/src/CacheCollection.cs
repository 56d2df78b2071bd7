using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Obrabex.Libraries.SessionTasks
{
    /// <summary>
    /// A collection that supports reset events
    /// </summary>
    public abstract class CacheCollection<T> : System.Collections.ObjectModel.Collection<T>, ICacheObject
    {
        /// <summary>
        /// True if change events should be suppressed
        /// </summary>
        protected bool SupressChangeEvents { get; set; }


        /// <summary>
        /// <see cref="ICacheObject.Changed"/>
        /// </summary>
        public event EventHandler Changed;


        /// <summary>
        /// Raises the changed event
        /// </summary>
        protected virtual void OnChanged()
        {
            // Change notifications are skipped while SupressChangeEvents is set, so bulk
            // operations can raise a single event at the end instead of one per item.
            if (Changed != null && !SupressChangeEvents)
            {
                Changed(this, EventArgs.Empty);
            }
        }


        /// <summary>
        /// Adds a collection of items
        /// </summary>
        public void AddRange(System.Collections.Generic.IEnumerable<T> items)
        {
            // Remember whether suppression was already on, so a caller that set it before calling
            // AddRange keeps it set afterwards.
            bool bResetFlag = this.SupressChangeEvents;
            if (!bResetFlag)
            {
                this.SupressChangeEvents = true;
            }

            foreach (T i in items)
            {
                Add(i);
            }
            if (!bResetFlag)
            {
                this.SupressChangeEvents = false;
            }
            // One Changed event covers the whole batch; it is raised even when items is empty, and
            // again only if suppression was off on entry.
            OnChanged();
        }

        public T Find(Predicate<T> match)
        { 
            // A null predicate yields default(T) rather than throwing, the same result as no
            // match.
            if (match == null) return default(T);
            foreach (T i in this)
            {
                if (match(i))
                {
                    return i;
                }
            }
            return default(T);
        }

        public T[] ToArray()
        {
            T[] temp = new T[Count];
            // The snapshot is sized from Count first, so it holds exactly the current items in
            // order.
            CopyTo(temp, 0);
            return temp;
        }

        /// <summary>
        /// Clears items from the collection
        /// </summary>
        protected override void ClearItems()
        {
            base.ClearItems();
            OnChanged();
        }

        /// <summary>
        /// Sets an item in the collection
        /// </summary>
        protected override void SetItem(int index, T item)
        {
            base.SetItem(index, item);
            OnChanged();
        }

        /// <summary>
        /// Removes an item by index
        /// </summary>
        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            OnChanged();
        }

        /// <summary>
        /// Inserts items into the collection
        /// </summary>
        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            OnChanged();
        }
    }
}
