using Obrabex.Sdx.Rbp.Client.Models;
using System;
namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Contract
{
    /// <summary>
    /// Representation of a view model that responds to risk based protection messages.
    /// </summary>
    internal interface IRiskBasedProtectionViewModel
    {
        /// <summary>
        /// Settable so that messages can be matched to this view model.
        /// </summary>
        Guid Id { get; set; }

        OpinionRiskLevel RiskLevel { get; }

        /// <summary>
        /// Releases resources held by the view model.
        /// </summary>
        void Cleanup();

        string EmailIdentifier { get; }
    }
}
