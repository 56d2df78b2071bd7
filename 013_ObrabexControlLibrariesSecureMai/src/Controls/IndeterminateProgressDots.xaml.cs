/*
 * Code-behind for a user control whose look comes wholly from its XAML; the constructor only loads
 * that markup.
 */
using System.Windows.Controls;

namespace Obrabex.ControlLibraries.SecureMail.Controls
{
    /// <summary>
    /// Interaction logic for IndeterminateProgressDots.xaml
    /// </summary>
    public partial class IndeterminateProgressDots : UserControl
    {
        public IndeterminateProgressDots()
        {
            InitializeComponent();
        }
    }
}
