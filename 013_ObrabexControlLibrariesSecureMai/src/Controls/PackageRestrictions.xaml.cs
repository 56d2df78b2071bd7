/*
 * A dialog window that takes focus onto itself when clicked and closes on Alt+O (accept, only
 * while OK is enabled) or Alt+C (cancel), because setting DialogResult ends the dialog.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Obrabex.ControlLibraries.SecureMail.Windows;

namespace Obrabex.ControlLibraries.SecureMail.Controls
{
    public partial class PackageRestrictions : CenterWindow
    {
        #region Constructor

        public PackageRestrictions()
        {
            InitializeComponent();
        }

        #endregion Constructor

        #region UIEvents

        //Hand over focus to whatever element is being clicked on
        private void PackageRestrictions_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            PackageRestrictions restrictionsWindow = sender as PackageRestrictions;
            // Makes the window its own focused element, which pulls logical focus out of any child
            // control.
            FocusManager.SetFocusedElement(restrictionsWindow, restrictionsWindow);
        }

        //On OK - Alt + O or Cancel - Alt + C
        private void PackageRestrictions_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // This polls the live key state instead of e.Key, because WPF reports the key as
            // Key.System while Alt is held.
            if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
            {
                if (Keyboard.IsKeyDown(Key.O) && btnDialogOk.IsEnabled)
                    DialogResult = true;
                else if (Keyboard.IsKeyDown(Key.C))
                    DialogResult = false;
            }
        }
    }
    #endregion
}
