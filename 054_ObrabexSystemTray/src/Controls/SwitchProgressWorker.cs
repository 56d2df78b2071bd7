using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Obrabex.Sdx.Controls
{
    /// <summary>
    /// Runs DoWork on a worker thread while the progress form is held modal but transparent on the UI thread;
    /// it appears only when the work asks for it. RunWorkerAsync returns after Completed has been raised.
    /// </summary>
    public class SwitchProgressWorker : IDisposable
    {
        private readonly BackgroundWorker _worker = new BackgroundWorker();
        private readonly Form _form = new Form { Text = "Obrabex Switch", Width = 320, Height = 100, FormBorderStyle = FormBorderStyle.FixedDialog, ControlBox = false, StartPosition = FormStartPosition.CenterScreen, Opacity = 0, ShowInTaskbar = false };
        private readonly Label _text = new Label { Dock = DockStyle.Fill, TextAlign = System.Drawing.ContentAlignment.MiddleCenter };

        public event DoWorkEventHandler DoWork
        {
            add { _worker.DoWork += value; }
            remove { _worker.DoWork -= value; }
        }

        public event EventHandler Completed;

        public SwitchProgressWorker()
        {
            _form.Controls.Add(_text);
            _worker.RunWorkerCompleted += (s, e) =>
            {
                var handler = Completed;
                if (handler != null)
                    handler(this, EventArgs.Empty);
                _form.DialogResult = DialogResult.OK;
            };
        }

        /// <summary>May be called from the worker thread.</summary>
        public void ShowProgressForm()
        {
            OnUiThread(() => _form.Opacity = 1);
        }

        /// <summary>May be called from the worker thread.</summary>
        public void UpdateProgressText(string text)
        {
            OnUiThread(() => _text.Text = text);
        }

        public void RunWorkerAsync(IWin32Window parent, object state)
        {
            _form.CreateControl();
            _worker.RunWorkerAsync(state);
            _form.ShowDialog(parent);
        }

        private void OnUiThread(Action action)
        {
            if (_form.InvokeRequired)
                _form.BeginInvoke(action);
            else
                action();
        }

        public void Dispose()
        {
            _worker.Dispose();
            _form.Dispose();
        }
    }
}
