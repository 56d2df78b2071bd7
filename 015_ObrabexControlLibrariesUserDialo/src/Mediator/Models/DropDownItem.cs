namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Models
{
    /// <summary>
    /// One entry in a drop-down. Id is the value that comes back as SelectedItemId in the matching
    /// response.
    /// </summary>
    public sealed class DropDownItem
    {
        /// <summary>
        /// Image for the DropDown item.
        /// </summary>
        public byte[] Image { get; set; } = new byte[0];

        /// <summary>
        /// Name of the DropDown item.
        /// </summary>
        public string Name { get; set; } = "";

        /// <summary>
        /// Description of the DropDown item.
        /// </summary>
        public string Description { get; set; } = "";

        /// <summary>
        /// Id of the DropDown item.
        /// </summary>
        public string Id { get; set; } = "";
    }
}
