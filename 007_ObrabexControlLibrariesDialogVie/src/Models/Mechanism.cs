using System.Windows.Media;

namespace Obrabex.ControlLibraries.DialogViews.Models
{
    /// <summary>
    /// One data exchange mechanism offered by SelectDemMechanism.
    /// </summary>
    public class Mechanism
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public ImageSource Image { get; set; }
    }
}
