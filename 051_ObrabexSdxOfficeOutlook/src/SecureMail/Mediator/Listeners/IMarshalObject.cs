using System;
using GalaSoft.MvvmLight.Threading;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners
{
    /// <summary>
    /// Provides an alias interface to the WPF <see cref="DispatcherHelper"/> object
    /// </summary>
    public interface IMarshalObject
    {
        /// <summary>
        /// Runs in action on the Main UI thread with the given generic type
        /// </summary>
        /// <typeparam name="T">The type of object to pass to the delegate</typeparam>
        /// <param name="action">The action to delegate</param>
        /// <param name="obj1">The object to pass to the action</param>
        void RunOnMainThread<T>(Action<T> action, T obj1);

        /// <summary>
        /// Delegates an action to the main Ui thread, and possibly on an asynchronous operation on a .net pool thread
        /// </summary>
        /// <param name="action">The Action to execute in an asynchronous operation on a .net pool thread</param>
        void RunOnMainThread(Action action);
    }
}
