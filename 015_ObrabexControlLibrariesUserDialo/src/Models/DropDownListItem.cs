using System.Windows.Media;

namespace Obrabex.ControlLibraries.UserDialogs.Models
{
    /// <summary>
    /// One entry of a classification, tag or mechanism list, built from a DropDownItem.
    /// </summary>
    public abstract class DropDownListItem
    {
        public string Name { get; set; } = "";

        public string Description { get; set; } = "";

        public string Id { get; set; } = "";

        public ImageSource Image { get; set; }

        public override string ToString() => Name;
    }

    public sealed class ClassificationItem : DropDownListItem
    {
    }

    public sealed class TagItem : DropDownListItem
    {
    }

    public sealed class MechanismItem : DropDownListItem
    {
    }

    /// <summary>
    /// One row of the matches list.
    /// </summary>
    public sealed class MatchListItem
    {
        public string Category { get; set; } = "";

        public string Match { get; set; } = "";

        public string Location { get; set; } = "";
    }

    /// <summary>
    /// One line of the send validation lists.
    /// </summary>
    public sealed class ValidationItem
    {
        public string Text { get; set; } = "";
    }
}
