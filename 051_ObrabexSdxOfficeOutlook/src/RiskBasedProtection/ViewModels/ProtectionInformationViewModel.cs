using Obrabex.Sdx.Rbp.Client.Models;

namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.ViewModels
{
    /// <summary>
    ///     Represents the protection information icon button.
    /// </summary>
    internal sealed class ProtectionInformationViewModel
    {
        /// <summary>
        ///     Gets or sets the action text.
        /// </summary>
        public string ActionText { get; set; }

        /// <summary>
        ///     Gets or sets the action type.
        /// </summary>
        public OpinionProtectionInformationActionType ActionType { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether the information action is visible.
        /// </summary>
        public bool IsActionVisible { get; set; }

        /// <summary>
        ///     Gets or sets the icon type.
        /// </summary>
        public OpinionProtectionInformationLevel InformationLevel { get; set; }

        /// <summary>
        ///     Gets or sets a message.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        ///     Gets or sets a tooltip.
        /// </summary>
        public string ToolTip { get; set; }
    }
}
