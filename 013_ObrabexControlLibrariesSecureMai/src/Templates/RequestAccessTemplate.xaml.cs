/*
 * Code-behind whose constructor only loads the paired XAML resource dictionary; it defines no
 * handlers.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obrabex.ControlLibraries.SecureMail.Templates
{
    public partial class RequestAccessTemplate : ResourceDictionary
    {
        public RequestAccessTemplate()
        {
            InitializeComponent();
        }
    }
}
