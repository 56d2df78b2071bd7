/*
 * Appends tags to a DEM selection parameters' tag list by copying the current list, adding the new
 * tags and storing the result as a new array.
 */
using System.Linq;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;

namespace Obrabex.Sdx.Office.Outlook.DemExtensions
{
    internal static class DemSelectionParametersExtensions
    {
        internal static void AppendTags(this DEMSelectionParameters demSelectionParameters, System.Collections.Generic.IEnumerable<string> tags)
        {
            // A null list becomes empty first, and null tags add nothing. Order is preserved and
            // duplicates are kept.
            demSelectionParameters.TagList = demSelectionParameters.TagList ?? System.Array.Empty<string>();
            var combinedTags = demSelectionParameters.TagList.ToList();
            combinedTags.AddRange(tags ?? new System.Collections.Generic.List<string>());
            demSelectionParameters.TagList = combinedTags.ToArray();
        }
    }
}
