using System.Collections.Generic;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Models
{
    /// <summary>
    /// DefaultItemId may be null, and nothing here checks it against the Ids in Items.
    /// </summary>
    public sealed class DropDownItems
    {
        /// <summary>
        /// Optionally set the default item Id to select initially in the drop down
        /// </summary>
        public string DefaultItemId { get; set; }
        /// <summary>
        /// List of DropDown items which will be displayed in the control.
        /// </summary>
        public IEnumerable<DropDownItem> Items { get; set; } = new List<DropDownItem>();
    }
}
