/*
 * Declares a centred window whose constructor only loads its XAML through InitializeComponent and
 * adds no other logic.
 */
using System.Windows;
using Obrabex.ControlLibraries.SecureMail.ViewModels;
using Obrabex.Libraries.Registrar.ThemeKeys;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;

namespace Obrabex.ControlLibraries.SecureMail.Windows
{
    public partial class TnpConfirmationDialog : CenterWindow
    {

        public TnpConfirmationDialog()
        {
            InitializeComponent();
        }
    }
}
