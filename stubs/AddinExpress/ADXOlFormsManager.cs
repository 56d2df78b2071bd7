// Stand-in for Add-in Express AddinExpress.OL.ADXOlFormsManager / ADXOlFormsCollectionItem (not served here).
// The host (Outlook's part) tells the manager when a window comes up or closes; each item then keeps one form
// of its FormType per window. Errors in forms are handed to the Error event (rethrown when nobody handles them).
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace AddinExpress.OL
{
    public class ADXOlFormsManager : Component
    {
        public List<ADXOlFormsCollectionItem> Items { get; } = new List<ADXOlFormsCollectionItem>();

        public event EventHandler<ADXOlFormsManagerErrorEventArgs> Error;

        /// <summary>The window (Explorer or Inspector) that is active now, or null.</summary>
        public object ActiveWindow { get; private set; }

        /// <summary>Host: a window was opened or activated; shows the items' forms for it.</summary>
        public void ShowForms(object window, bool isInspector)
        {
            ActiveWindow = window;
            foreach (var item in Items)
            {
                item.Current = null;
                if (isInspector ? !item.ForInspectors : !item.ForExplorers)
                {
                    continue;
                }

                try
                {
                    var form = item.GetOrCreate(window, isInspector);
                    item.Current = form;
                    if (!form.StandardPaneActive && !form.Visible)
                    {
                        form.Visible = true;
                    }
                }
                catch (Exception e) when (Raise(e))
                {
                }
            }
        }

        /// <summary>Host: a window closed; its forms are disposed.</summary>
        public void CloseForms(object window)
        {
            if (ReferenceEquals(ActiveWindow, window))
            {
                ActiveWindow = null;
            }

            foreach (var item in Items)
            {
                try
                {
                    item.Remove(window);
                }
                catch (Exception e) when (Raise(e))
                {
                }
            }
        }

        private bool Raise(Exception e)
        {
            var args = new ADXOlFormsManagerErrorEventArgs(e);
            Error?.Invoke(this, args);
            return args.Handled;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (var item in Items)
                {
                    item.Remove(null);
                }
            }

            base.Dispose(disposing);
        }
    }

    public class ADXOlFormsManagerErrorEventArgs : EventArgs
    {
        public ADXOlFormsManagerErrorEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }

        public bool Handled { get; set; }
    }

    public class ADXOlFormsCollectionItem
    {
        private readonly List<ADXOlForm> _forms = new List<ADXOlForm>();

        /// <summary>The ADXOlForm subclass this item creates (needs a parameterless constructor, may be non-public).</summary>
        public Type FormType { get; set; }

        public bool ForExplorers { get; set; }

        public bool ForInspectors { get; set; }

        internal ADXOlForm Current { get; set; }

        /// <summary>The form this item holds in the given Explorer or Inspector, or null.</summary>
        public ADXOlForm GetForm(object window)
        {
            return _forms.Find(f => !f.IsDisposed && ReferenceEquals(f.ExplorerObj ?? f.InspectorObj, window));
        }

        /// <summary>The form this item holds in the active window, or null.</summary>
        public ADXOlForm GetCurrentForm()
        {
            return Current != null && !Current.IsDisposed ? Current : null;
        }

        internal ADXOlForm GetOrCreate(object window, bool isInspector)
        {
            var form = GetForm(window);
            if (form != null)
            {
                return form;
            }

            form = (ADXOlForm)Activator.CreateInstance(FormType, true);
            if (isInspector)
            {
                form.InspectorObj = window;
            }
            else
            {
                form.ExplorerObj = window;
            }

            _forms.Add(form);
            return form;
        }

        /// <summary>Disposes the forms of one window, or all forms when window is null.</summary>
        internal void Remove(object window)
        {
            foreach (var form in _forms.FindAll(f => window == null || ReferenceEquals(f.ExplorerObj ?? f.InspectorObj, window)))
            {
                _forms.Remove(form);
                if (ReferenceEquals(Current, form))
                {
                    Current = null;
                }

                form.Dispose();
            }
        }
    }
}
