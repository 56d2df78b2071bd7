/*
 * Wraps a form so other threads can close it or run code on it through the SynchronizationContext
 * captured in the constructor, and records whether the user cancelled it. Build it on the UI
 * thread, since Close, Send and Invoke all marshal to the context current at construction. Close
 * sets a flag that the FormClosed handler reads, so closes the code itself requests do not count
 * as cancels.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace Obrabex.Sdx.Office.Outlook.Legacy
{
    /// <summary>
    /// ProgressDialogWrapper is a wrapper around a generic Form. It provides the
    /// ability to invoke methods of the form in a thread-safe fashion.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    sealed class ProgressDialogWrapper<T> : IDisposable where T : Form, new()
    {
        private readonly SynchronizationContext _syncContext;

        public ProgressDialogWrapper() :
            this(new T())
        {
        }

        readonly private object _lock = new object();

        private bool _closeRequested;

        public ProgressDialogWrapper(T form)
        {
            if (form == null)
            {
                throw new ArgumentNullException("form");
            }

            Form = form;
            Form.FormClosed += Form_FormClosed;

            _syncContext = SynchronizationContext.Current;
        }

        private void Form_FormClosed(object sender, FormClosedEventArgs e)
        {
            // True only for a close the form made itself with DialogResult.Cancel, such as from a
            // Cancel button; the flag is then cleared so the next showing starts fresh.
            CancelPending = !_closeRequested && this.Form.DialogResult == DialogResult.Cancel;
            _closeRequested = false;
        }

        public DialogResult ShowDialog(IWin32Window parent)
        {
            Form.StartPosition = parent != null ? FormStartPosition.CenterParent : FormStartPosition.CenterScreen;
            return Form.ShowDialog(parent);
        }

        public void Show()
        {
            Form.StartPosition = FormStartPosition.CenterScreen;
            // Shows modally, so this call blocks until the form closes.
            Form.ShowDialog();
        }

        public void Show(IWin32Window parent)
        {
            Form.StartPosition = FormStartPosition.CenterScreen;
            Form.Show(parent);
        }

        public void Close()
        {
            // post the event to ensure that it is executed by the thread which created the form
            _syncContext.Post(
                x =>
                {
                    lock (_lock)
                    {
                        Form form = this.Form;
                        // Post returns at once, so this may run after Dispose has set Form to
                        // null; then nothing is closed.
                        if (form == null) { return; }

                        _closeRequested = true;
                        form.Close();
                    }
                }, null);
        }

        public void Send(Action<T> action)
        {
            // Send the event and wait for it to complete
            _syncContext.Send(x => { T form = x as T; action(form); }, Form);
        }

        public void Invoke(Action<T> action)
        {
            // Unlike Send, this queues the action and returns without waiting for it; the form
            // passed is the one held when Invoke was called.
            _syncContext.Post(x => { T form = x as T; action(form); }, Form);
        }

        public bool CancelPending
        {
            get;
            private set;
        }

        public T Form
        {
            get;
            private set;
        }

        public void Dispose()
        {
            Form.FormClosed -= Form_FormClosed;
            Form?.Dispose();
            this.Form = default(T);
        }
    }

}
