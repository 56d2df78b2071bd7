using System;
using System.Collections.Generic;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.ViewModels;
using Obrabex.Sdx.Rbp.Client.Models;
using Obrabex.Sdx.Server.Utilities;
using System.Windows.Media;
using System.Collections.ObjectModel;
using System.Linq;

namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection
{
    internal static class Extensions
    {
        /// <summary>
        /// Converts an <see cref="OpinionRiskGroup"/> object into a <see cref="RiskGroupViewModel"/>.
        /// <para>This will not copy over the hidden recipients collection.</para>
        /// </summary>
        /// <param name="riskGroup">The risk group model.</param>
        /// <returns>THe view model.</returns>
        public static RiskGroupViewModel ToViewModel(this OpinionRiskGroup riskGroup)
        {
            // The group's colour is rewritten on the model itself, so the leading '#' is gone for
            // any later reader. The rest must be at least six hex digits in RRGGBB order, for
            // example "#FF8000" gives red 255, green 128, blue 0; a shorter or non-hex value
            // throws.
            riskGroup.Color = riskGroup.Color.Trim('#');
            var groupViewModel = new RiskGroupViewModel
            {
                Recipients = new ObservableCollection<RiskGroupRecipientViewModel>(),
                HiddenRecipients = new List<RiskGroupRecipientViewModel>(),
                Color = new SolidColorBrush(Color.FromRgb(Convert.ToByte(riskGroup.Color.Substring(0, 2), 16), Convert.ToByte(riskGroup.Color.Substring(2, 2), 16), Convert.ToByte(riskGroup.Color.Substring(4, 2), 16))),

                ToolTip = riskGroup.ToolTip,
                Title = riskGroup.Title,
                Text = riskGroup.Text,
                DisplayCount = riskGroup.DisplayCount ?? int.MaxValue,
            };

            // Hides recipients within the group
            if (groupViewModel.DisplayCount > 0)
            {
                // A null display count means show everyone. With five people and a count of 2, two
                // are shown and three are hidden.
                riskGroup.People?.Take(riskGroup.DisplayCount ?? int.MaxValue).ForEach(x => groupViewModel.Recipients.Add(x.ToViewModel()));
                // Skip with the same count keeps shown and hidden disjoint and together equal to
                // all people.
                riskGroup.People?.Skip(riskGroup.DisplayCount ?? int.MaxValue).ForEach(x => groupViewModel.HiddenRecipients.Add(x.ToViewModel()));
                groupViewModel.HasHiddenRecipients = groupViewModel.HiddenRecipients.Any();
            }
            else
            {
                // A count of zero or less hides nothing, so every person is shown and the show-all
                // flag stays false.
                riskGroup.People?.ForEach(x => groupViewModel.Recipients.Add(x.ToViewModel()));
            }

            return groupViewModel;
        }

        /// <summary>
        /// Converts a risk group recipient entity into a view model.
        /// </summary>
        /// <param name="riskGroupRecipient">The risk group recipient model.</param>
        /// <returns>The view model.</returns>
        public static RiskGroupRecipientViewModel ToViewModel(this OpinionRecipient riskGroupRecipient)
        {
            return new RiskGroupRecipientViewModel
            {
                ToolTip = riskGroupRecipient.ToolTip,
                EmailAddress = riskGroupRecipient.Email,
                ActionType = riskGroupRecipient.ActionType,
                ActionParameter = riskGroupRecipient.ActionParameter,
                IsActionVisible = riskGroupRecipient.ActionType != OpinionRecipientActionType.None,
                Name = riskGroupRecipient.Name,
                Icon = riskGroupRecipient.Icon
            };
        }

        /// <summary>
        /// Converts the stats from the opinion response into a view model.
        /// </summary>
        /// <param name="protectionInformation">The protection information.</param>
        /// <returns>The view model.</returns>
        public static ProtectionInformationViewModel ToViewModel(this OpinionProtectionInformation protectionInformation)
        {
            return new ProtectionInformationViewModel
            {
                ActionText = protectionInformation.ActionText,
                ActionType = protectionInformation.ActionType,
                IsActionVisible = protectionInformation.ActionType != OpinionProtectionInformationActionType.None,
                InformationLevel = protectionInformation.IconType,
                Message = protectionInformation.Text,
                ToolTip = protectionInformation.ToolTip
            };
        }

        /// <summary>
        /// Converts a <see cref="Version"/> object into a string.
        /// </summary>
        /// <param name="version">The version object.</param>
        /// <returns>A string.</returns>
        public static string ToDateString(this Version version)
        {
            var seb = new System.Text.StringBuilder();
            seb.Append(version.Major);
            seb.Append(".");
            seb.Append(version.Minor.ToString("00"));
            seb.Append(".");
            seb.Append(version.Build.ToString());
            seb.Append(".");
            seb.Append(version.Revision.ToString());
            return seb.ToString();
        }

        /// <summary>
        /// Filters the captures sent back from the get-opinion call.
        /// <remarks>Captures starting with a specific character are used for name matching functions only and shouldn't be shown to the user.</remarks>
        /// </summary>
        /// <param name="captures">A collection of captures.</param>
        /// <returns>A filtered collection of captures</returns>
        public static System.Collections.Generic.IEnumerable<Capture> RemoveSensitiveCaptures(this System.Collections.Generic.IEnumerable<Capture> captures)
        {
            // Ordinal matching keeps the prefix test culture independent; a capture with no
            // category is kept.
            return captures.Where(x => x.Category?.StartsWith("#@_", StringComparison.Ordinal) != true);
        }
    }
}
