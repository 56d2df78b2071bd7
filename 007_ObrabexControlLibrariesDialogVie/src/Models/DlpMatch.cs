/*
 * Holds one DLP match: where it was found, its category and the matched text.
 */
namespace Obrabex.ControlLibraries.DialogViews.Models
{
    public class DlpMatch
    {
        public string Location { get; set; }

        public string Category { get; set; }

        public string Match { get; set; }
    }
}
