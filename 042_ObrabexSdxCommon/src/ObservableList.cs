using System;
using System.Collections.Generic;

namespace Obrabex.Sdx.Common
{
  /// <summary>
  /// The <see cref="ObservableList{T}"/> fires events when entries are changed, the individual changes raise the <see cref="ItemChanged"/>
  /// event. Bulk changes result in the <see cref="Changed"/> event being raised.
  /// </summary>
  [Serializable]
  public class ObservableList<T> : IList<T>
  {
    /// <summary>
    /// The IList constructor wraps the given list rather than copying it, so changes made through
    /// the original list raise no events.
    /// </summary>
    private readonly IList<T> _internalList;
    private bool _bulkUpdate;

    /// <summary>
    /// Raised when an item is added, removed or updated to the list
    /// </summary>
    public event EventHandler<ListChangeEventArgs<T>> ItemChanged;

    /// <summary>
    /// Raised when a list is cleared
    /// </summary>
    public event EventHandler Cleared;

    /// <summary>
    /// Raised when a change occurs to the list (but not for individual items)
    /// </summary>
    public event EventHandler Changed;

    #region Constructors

    public ObservableList()
    {
      _internalList = new List<T>();
    }

    public ObservableList(IList<T> list)
    {
      _internalList = list;
    }

    /// <summary>
    /// A List&lt;T&gt; argument binds to the IList overload and is wrapped; only other enumerables
    /// are copied.
    /// </summary>
    public ObservableList(IEnumerable<T> collection)
    {
      _internalList = new List<T>(collection);
    }

    #endregion

    /// <summary>
    /// <see cref="List{T}.Find"/>
    /// </summary>
    public T Find(Predicate<T> match)
    {
      // Returns default(T) when nothing matches, so for value types a matching default cannot be
      // told apart from no match.
      if (match == null)
      {
        throw new ArgumentNullException("match");
      }

      foreach (var item in _internalList)
      {
        if (match(item))
        {
          return item;
        }
      }

      return default(T);
    }

    /// <summary>
    /// <see cref="List{T}.AddRange"/>
    /// </summary>
    public void AddRange(IEnumerable<T> items)
    {
      // Per-item events are suppressed during the loop, and a single Changed is raised after it.
      StartBulkUpdate();

      foreach (var item in items)
      {
        Add(item);
      }

      EndBulkUpdate();

      OnChanged(EventArgs.Empty);
    }

    /// <summary>
    /// Used with <see cref="EndBulkUpdate"/>, causes item update events to be stifled.
    /// This is to be used when adding or updating many items, then <see cref="EndBulkUpdate"/> when complete
    /// </summary>
    public void StartBulkUpdate()
    {
      // A plain flag with no count: in nested Start/End pairs, the first EndBulkUpdate re-enables
      // events. EndBulkUpdate itself raises no event.
      _bulkUpdate = true;
    }

    /// <summary>
    /// <see cref="StartBulkUpdate"/>
    /// </summary>
    public void EndBulkUpdate()
    {
      _bulkUpdate = false;
    }

    /// <summary>
    /// Raises the <see cref="ItemChanged"/> event
    /// </summary>
    /// <param name="args"></param>
    protected virtual void OnItemChanged(ListChangeEventArgs<T> args)
    {
      var handler = ItemChanged;
      if (handler != null)
      {
        handler(this, args);
      }
      // Every item event is followed by Changed. A Changed subscriber therefore gets one call per
      // single change and one per AddRange.
      OnChanged(EventArgs.Empty);
    }

    /// <summary>
    /// Raises the <see cref="Cleared"/> event
    /// </summary>
    /// <param name="args"></param>
    protected virtual void OnCleared(EventArgs args)
    {
      var handler = Cleared;
      if (handler != null)
      {
        handler(this, args);
      }
      // Clear raises Cleared and then Changed.
      OnChanged(EventArgs.Empty);
    }

    /// <summary>
    /// Raises the <see cref="Changed"/> event
    /// </summary>
    /// <param name="args"></param>
    protected virtual void OnChanged(EventArgs args)
    {
      var handler = Changed;
      if (handler != null)
      {
        handler(this, args);
      }
    }


    #region IList<T> Members

    /// <summary>
    /// <see cref="IList{T}.IndexOf"/>
    /// </summary>
    /// <param name="item"></param>
    /// <returns></returns>
    public int IndexOf(T item)
    {
      return _internalList.IndexOf(item);
    }

    /// <summary>
    /// <see cref="IList{T}.Insert"/>
    /// </summary>
    /// <param name="index"></param>
    /// <param name="item"></param>
    public void Insert(int index, T item)
    {
      _internalList.Insert(index, item);
      if (!_bulkUpdate)
      {
        OnItemChanged(new ListChangeEventArgs<T>(item, ChangeType.Add));
      }
    }

    /// <summary>
    /// <see cref="IList{T}.RemoveAt"/>
    /// </summary>
    /// <param name="index"></param>
    public void RemoveAt(int index)
    {
      // Read before removal so the event can carry the item. An out-of-range index throws here,
      // before anything is removed or raised.
      var item = _internalList[index];
      _internalList.RemoveAt(index);
      if (!_bulkUpdate)
      {
        OnItemChanged(new ListChangeEventArgs<T>(item, ChangeType.Remove));
      }
    }

    /// <summary>
    /// <see cref="IList{T}.Item"/>
    /// </summary>
    /// <param name="index"></param>
    /// <returns></returns>
    public T this[int index]
    {
      get { return _internalList[index]; }
      set
      {
        _internalList[index] = value;
        if (!_bulkUpdate)
        {
          // The event carries the new value; the replaced value is not reported.
          OnItemChanged(new ListChangeEventArgs<T>(_internalList[index], ChangeType.Update));
        }
      }
    }

    #endregion

    #region ICollection<T> Members

    /// <summary>
    /// <see cref="ICollection{T}.Add"/>
    /// </summary>
    /// <param name="item"></param>
    public void Add(T item)
    {
      _internalList.Add(item);
      if (!_bulkUpdate)
      {
        OnItemChanged(new ListChangeEventArgs<T>(item, ChangeType.Add));
      }
    }

    /// <summary>
    /// <see cref="ICollection{T}.Clear"/>
    /// </summary>
    public void Clear()
    {
      _internalList.Clear();
      // Clearing during a bulk update raises no event at all.
      if (!_bulkUpdate)
      {
        OnCleared(EventArgs.Empty);
      }
    }

    /// <summary>
    /// <see cref="ICollection{T}.Contains"/>
    /// </summary>
    /// <param name="item"></param>
    /// <returns></returns>
    public bool Contains(T item)
    {
      return _internalList.Contains(item);
    }

    /// <summary>
    /// <see cref="ICollection{T}.CopyTo"/>
    /// </summary>
    /// <param name="array"></param>
    /// <param name="arrayIndex"></param>
    public void CopyTo(T[] array, int arrayIndex)
    {
      _internalList.CopyTo(array, arrayIndex);
    }

    /// <summary>
    /// <see cref="ICollection{T}.Count"/>
    /// </summary>
    public int Count
    {
      get { return _internalList.Count; }
    }

    /// <summary>
    /// <see cref="ICollection{T}.IsReadOnly"/>
    /// </summary>
    public bool IsReadOnly
    {
      get { return _internalList.IsReadOnly; }
    }

    /// <summary>
    /// <see cref="ICollection{T}.Remove"/>
    /// </summary>
    /// <param name="item"></param>
    /// <returns></returns>
    public bool Remove(T item)
    {
      var result = _internalList.Remove(item);
      // No event when the item was not in the list.
      if (result && !_bulkUpdate)
      {
        OnItemChanged(new ListChangeEventArgs<T>(item, ChangeType.Remove));
      }
      return result;
    }

    #endregion

    #region IEnumerable<T> Members

    /// <summary>
    /// <see cref="IEnumerable{T}.GetEnumerator"/>
    /// </summary>
    /// <returns></returns>
    public IEnumerator<T> GetEnumerator()
    {
      return _internalList.GetEnumerator();
    }

    #endregion

    #region IEnumerable Members

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    #endregion
  }

  /// <summary>
  /// Contains the contents of the change made to an item in an observable list
  /// </summary>
  /// <typeparam name="T"></typeparam>
  public class ListChangeEventArgs<T> : EventArgs
  {
    /// <summary>
    /// The item being changed
    /// </summary>
    public T Item { get; private set; }

    /// <summary>
    /// The change type: add, remove or update
    /// </summary>
    public ChangeType Type { get; private set; }

    /// <summary>
    /// Constructs a change
    /// </summary>
    /// <param name="item"></param>
    /// <param name="type"></param>
    public ListChangeEventArgs(T item, ChangeType type)
    {
      Item = item;
      Type = type;
    }
  }
}
