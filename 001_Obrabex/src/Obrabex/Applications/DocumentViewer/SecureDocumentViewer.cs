/*
 * Document viewer that builds a repeated-name watermark text, can blur its content host or toggle
 * the watermark block, and blocks copy, print and drag. Both effects depend on template parts
 * found in OnApplyTemplate; before that runs, or if a part is missing, the calls do nothing.
 */
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows;
namespace Obrabex.Applications.DocumentViewer
{
    public class SecureDocumentViewer : System.Windows.Controls.DocumentViewer
    {
        private string _watermark=null;
        /// <summary>
        /// Built on first read and then cached: the user principal name plus a space is appended
        /// 453 times (i runs 0 to 452), so a 10-character name gives 11 × 453 = 4983 characters. An
        /// empty name still yields 453 spaces, which is non-empty, so it is not rebuilt.
        /// </summary>
        public string Watermark
        {
            get
            {
                if (string.IsNullOrEmpty(_watermark))
                {
                    string nameAndSpace=string.Format("{0} ",App.GetUserPrincipleName());
                    for (int i = 0; i <= 452; i++)
                        _watermark += nameAndSpace;
             
                }

                return _watermark;
            }
        }

        ScrollViewer _host;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _host = Template.FindName("PART_ContentHost", this) as ScrollViewer;
            _watermarkTextBlock = Template.FindName("PART_Watermark", this) as TextBlock;
        }

        TextBlock _watermarkTextBlock = null;

        public void EnableBlur(bool enabled)
        {
            if (_host != null)
            {
                // A new Gaussian blur of radius 20 is created each time blur is enabled; passing
                // false removes any effect.
                _host.Effect = enabled ? new BlurEffect{KernelType=KernelType.Gaussian,Radius=20} : null;
            }
        }
        public void ShowWatermark(bool show)
        {
            if (_watermarkTextBlock != null)
            {
                _watermarkTextBlock.Visibility = show ? Visibility.Visible : Visibility.Hidden;
            }
        }


    #region Disable Printing/Selection
      
        protected override void OnPreviewKeyDown(KeyEventArgs e) 
        {
            // Testing only the Control bit means Ctrl+Shift+C is also swallowed; the base handler
            // still runs afterwards.
            if ((Keyboard.Modifiers & ModifierKeys.Control) > 0 && e.Key == Key.C) 
                e.Handled = true;
            base.OnPreviewKeyDown(e); 
        } 
        /// <summary>
        /// Empty override leaves the print command with no effect.
        /// </summary>
        protected override void OnPrintCommand() { } 

        protected override void OnQueryContinueDrag(QueryContinueDragEventArgs e)
        {
            e.Action = DragAction.Cancel;
            e.Handled = true;   
        }

        protected override void OnPreviewDragLeave(DragEventArgs e)
        {
            e.Handled = true;
        }

        protected override void OnDragLeave(DragEventArgs e)
        {
            e.Handled = true;
        }

        protected override void OnPreviewQueryContinueDrag(QueryContinueDragEventArgs e)
        {
            e.Action = DragAction.Cancel;
            e.Handled = true;
        }
    #endregion
    }
}
