using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Contract;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Messages;

namespace Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces
{
    /// <summary>
    /// Fluent setup: each Add and Update call returns this instance for chaining.
    /// </summary>
    internal interface IRiskBasedProtection
    {

        /// <summary>
        /// <remarks>It is recommended that this is invoked before loading <see cref="IRiskBasedProtection.AddRiskBasedProtection"/> 
        /// and <see cref="IRiskBasedProtection.UpdateRiskBasedProtection"/></remarks> 
        /// </summary>
        IRiskBasedProtection AddNotifier();

        IRiskBasedProtection AddRiskBasedProtection();

        IRiskBasedProtection UpdateRiskBasedProtection();

        /// <summary>
        /// Builds a change message for the current compose state; expandList controls whether lists
        /// are expanded.
        /// </summary>
        ComposeChangeMessage GetComposeChangeMessage(bool expandList);

        IRiskBasedProtectionViewModel RiskBasedProtectionViewModel { get; }

        /// <summary>
        ///     Check wether enabling BBC is enabled is enabled.
        ///     The feature is enabled if 
        ///     1) is not switched disabled, 
        ///     2) client policy has it enabled, 
        ///     3) SDX server has buiness benefit(BBC) feature setting enabled
        ///     4) SDX is integrated with SMA
        /// </summary>
        bool ShouldEnable();

        /// <summary>
        /// Settable from here, unlike the read-only view on the abstraction.
        /// </summary>
        bool SidePanelVisible { get; set; }
    }
}
