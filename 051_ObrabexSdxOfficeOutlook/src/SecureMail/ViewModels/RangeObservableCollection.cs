/*
 * Observable collection that raises its change notifications on the dispatcher of the first
 * handler whose target is a DispatcherObject.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Threading;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.ViewModels
{
  internal sealed class RangeObservableCollection<T> : ObservableCollection<T>
  {
    private bool _suppressNotification;

    public override event NotifyCollectionChangedEventHandler CollectionChanged;

    /// <summary>
    /// While _suppressNotification is true, no change is announced. Called off that dispatcher's
    /// thread, the method re-enters itself synchronously through Invoke at DataBind priority;
    /// called on that thread, it runs each handler in subscription order.
    /// </summary>
    protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
    {
      if (_suppressNotification)
        return;

      var eventHandler = CollectionChanged;

      if(eventHandler == null)
        return;

      var dispatcherObject = (from NotifyCollectionChangedEventHandler nh in eventHandler.GetInvocationList() select new { nh, dpo = nh.Target as DispatcherObject } into @t where @t.dpo != null select @t.dpo.Dispatcher).FirstOrDefault();

      if (dispatcherObject != null && !dispatcherObject.CheckAccess())
      {
        dispatcherObject.Invoke(() => OnCollectionChanged(e), DispatcherPriority.DataBind);
      }
      else
      {
        foreach (var nh2 in eventHandler.GetInvocationList().Cast<NotifyCollectionChangedEventHandler>())
          nh2(this, e);
      }
    }
  }
}
