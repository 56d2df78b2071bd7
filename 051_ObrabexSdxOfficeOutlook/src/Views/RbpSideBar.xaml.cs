namespace Obrabex.Sdx.Office.Outlook.Views
{
    /// <summary>The risk-based protection pane hosted by <see cref="RbpSideRegion"/>.</summary>
    public partial class RbpSideBar
    {
        public RbpSideBar()
        {
            InitializeComponent();
        }
    }
}
