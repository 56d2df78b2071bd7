/*
 * Moves work onto a UI thread, preferring the caller's current SynchronizationContext and falling
 * back to the MvvmLight UI dispatcher when there is none. The generic overload queues the work and
 * returns at once. The parameterless overload blocks until the action has run.
 */
using System;
using System.Threading;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Threading;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners
{
    internal class MarshalObject : IMarshalObject
    {
        public void RunOnMainThread<T>(Action<T> action, T obj1)
        {
            if (SynchronizationContext.Current != null)
            {
                // Post is asynchronous: the argument travels as object state and is cast back to T
                // inside the callback.
                SynchronizationContext.Current.Post(o => action.Invoke((T)o), obj1);
            }
            else
            {
                // Queued at Render priority without waiting for it to run.
                DispatcherHelper.UIDispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() => action.Invoke(obj1)));
            }
        }

        public void RunOnMainThread(Action action)
        {
            if (SynchronizationContext.Current is not null)
            {
                // Send runs the action on the context's thread and returns only after it finishes.
                SynchronizationContext.Current.Send(_ => action.Invoke(), null);
            }
            else
            {
                // Invoke blocks the caller until the action has run at Render priority.
                DispatcherHelper.UIDispatcher.Invoke(DispatcherPriority.Render, action);
            }
        }
    }
}
