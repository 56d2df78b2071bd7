// Stand-in for Add-in Express AddinExpress.OL.ADXOlForm (not served here): a WinForms form hosted in an Outlook
// window region. The forms manager (the host) creates it per window and shows it; every show raises
// ADXBeforeFormShow, where a handler may set Visible back; the final state raises ADXAfterFormShow/ADXAfterFormHide.
// The host raises ADXSelectionChange and ADXViewSwitch when the selection or the view of the form's explorer changes.
using System;
using System.Windows.Forms;

namespace AddinExpress.OL
{
    public delegate void BeforeFormShow_EventHandler();

    public delegate void AfterFormShow_EventHandler();

    public delegate void SelectionChange_EventHandler();

    public delegate void ViewSwitch_EventHandler();

    public delegate void ADXAfterFormHideEventHandler(object sender, ADXOlForm.ADXAfterFormHideEventArgs e);

    public class ADXOlForm : Form
    {
        private bool _inBeforeShow;

        public class ADXAfterFormHideEventArgs : EventArgs
        {
        }

        public event BeforeFormShow_EventHandler ADXBeforeFormShow;

        public event AfterFormShow_EventHandler ADXAfterFormShow;

        public event ADXAfterFormHideEventHandler ADXAfterFormHide;

        public event SelectionChange_EventHandler ADXSelectionChange;

        public event ViewSwitch_EventHandler ADXViewSwitch;

        /// <summary>The Outlook Explorer whose region holds this form (null in an inspector).</summary>
        public object ExplorerObj { get; internal set; }

        /// <summary>The Outlook Inspector whose region holds this form (null in an explorer).</summary>
        public object InspectorObj { get; internal set; }

        /// <summary>True while this form, not Outlook's standard pane, is the active one in its region.</summary>
        public bool Active { get; private set; }

        /// <summary>Set by ActivateStandardPane: the host then leaves the region to Outlook's own pane.</summary>
        public bool StandardPaneActive { get; private set; }

        /// <summary>Whether the region draws a header above the form (the stand-in draws none).</summary>
        protected virtual bool EnableHeader => true;

        public void ActivateStandardPane()
        {
            Active = false;
            StandardPaneActive = true;
        }

        public new void Activate()
        {
            StandardPaneActive = false;
            if (Visible)
            {
                Active = true;
                base.Activate();
            }
        }

        public new virtual void Hide()
        {
            base.Hide();
        }

        protected override void SetVisibleCore(bool value)
        {
            if (value)
            {
                StandardPaneActive = false;
            }

            if (value && !_inBeforeShow && !Visible && ADXBeforeFormShow != null)
            {
                // As in the host: the form is shown, then ADXBeforeFormShow may set Visible back; only the
                // final state raises ADXAfterFormShow.
                _inBeforeShow = true;
                try
                {
                    base.SetVisibleCore(true);
                    ADXBeforeFormShow();
                }
                finally
                {
                    _inBeforeShow = false;
                }

                if (Visible)
                {
                    ADXAfterFormShow?.Invoke();
                }

                return;
            }

            base.SetVisibleCore(value);
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            Active = Visible;
            if (_inBeforeShow || IsDisposed || Disposing)
            {
                return;
            }

            if (Visible)
            {
                ADXAfterFormShow?.Invoke();
            }
            else
            {
                ADXAfterFormHide?.Invoke(this, new ADXAfterFormHideEventArgs());
            }
        }
    }
}
