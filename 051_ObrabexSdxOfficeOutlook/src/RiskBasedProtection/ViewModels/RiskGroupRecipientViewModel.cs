using Obrabex.Sdx.Rbp.Client.Models;

namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.ViewModels
{
    /// <summary>
    ///     Represents an individual risk recipient entry
    /// </summary>
    internal sealed class RiskGroupRecipientViewModel
    {
        /// <summary>
        /// Gets or sets the action parameter.
        /// </summary>
        /// <value>
        /// The action parameter.
        /// </value>
        public string ActionParameter { get; set; }

        /// <summary>
        ///     Gets or sets the action type.
        /// </summary>
        public OpinionRecipientActionType ActionType { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether the action is visible.
        /// </summary>
        public bool IsActionVisible { get; set; }

        /// <summary>
        ///     Gets or sets the email address.
        /// </summary>
        public string EmailAddress { get; set; }

        /// <summary>
        ///     Gets or sets the icon path.
        /// </summary>
        public string Icon { get; set; }

        /// <summary>
        ///     Gets or sets the name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        ///     Gets or sets the ToolTip.
        /// </summary>
        public string ToolTip { get; set; }
    }
}
