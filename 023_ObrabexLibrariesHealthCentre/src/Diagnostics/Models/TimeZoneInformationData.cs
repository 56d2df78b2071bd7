/*
 * Time zone standard name and UTC offset, both kept as preformatted strings without validation.
 */
namespace Obrabex.Libraries.HealthCentre.Diagnostics.Models
{
    public sealed class TimeZoneInformationData
    {
        internal TimeZoneInformationData(string standardName, string utcOffset)
        {
            StandardName = standardName;
            UtcOffset = utcOffset;
        }

        public string StandardName { get; }

        public string UtcOffset { get; }
    }
}
