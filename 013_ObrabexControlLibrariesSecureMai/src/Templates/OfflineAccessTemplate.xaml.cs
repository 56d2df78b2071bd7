/*
 * Code-behind that only loads the XAML resource dictionary it is paired with.
 */
using System.Windows;

namespace Obrabex.ControlLibraries.SecureMail.Templates
{
    public partial class OfflineAccessTemplate : ResourceDictionary
    {
        public OfflineAccessTemplate()
        {
            InitializeComponent();
        }
    }
}
