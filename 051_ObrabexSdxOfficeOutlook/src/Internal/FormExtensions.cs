using System;
using System.Windows.Controls;
using System.Windows.Forms;
using Obrabex.Sdx.Office.Outlook.Diagnostics;

namespace Obrabex.Sdx.Office.Outlook.Internal
{
    static class FormExtensions
    {
        /// <summary>
        /// This extension method ensures that what you want to do is performed on the correct control thread and should be used instead of
        /// calling the Control.Invoke directly.        
        /// </summary>
        /// <param name="control"></param>
        /// <param name="action"></param>
        public static void InvokeIfRequired(this System.Windows.Forms.Control control, Action action)
        {
            // Calls on a control that is already disposed are traced and dropped, and nothing is
            // thrown.
            if (control.IsDisposed)
            {
                Globals.SwitchAddin.Trace(AddinEventIds.ControlIsDisposedOnInvoke, control.GetType());
                return;
            }

            try
            {
                if (control.InvokeRequired)
                    control.Invoke(new MethodInvoker(() => control.Invoke(action)));
                else
                    action.Invoke();
            }
            catch (ObjectDisposedException)
            {
                Globals.SwitchAddin.Trace(AddinEventIds.ControlIsDisposedOnInvokeException, control.GetType());
            }
        }

    }
}
