using System.Windows.Media;

namespace Obrabex.ControlLibraries.DialogViews.Models
{
    /// <summary>
    /// One classification (security label) the user can choose in ClassificationControl.
    /// </summary>
    public class Classification
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public ImageSource Image { get; set; }
    }
}
