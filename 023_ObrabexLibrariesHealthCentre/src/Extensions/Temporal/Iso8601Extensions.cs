/*
 * Formats a DateTime as date and time separated by a space, with no offset marker.
 */
using System;
namespace Obrabex.Libraries.HealthCentre.Extensions.Temporal
{
    public static class Iso8601Extensions
    {
        public static string ToIso8601DateTimeString(this DateTime dateTime)
        {
            return dateTime.ToString("yyyy-MM-dd HH:mm:ss");
        }
    }
}
