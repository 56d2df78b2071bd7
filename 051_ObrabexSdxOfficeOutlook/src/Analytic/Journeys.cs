/*
 * Keeps one process-wide dictionary from key objects to journeys, counting registrations per key.
 * Adding an existing key only raises its count, and removal drops the entry when the count reaches
 * zero.
 */
using Obrabex.Sdx.Office.Outlook.Analytic.Journey;
using System.Collections.Generic;

namespace Obrabex.Sdx.Office.Outlook.Analytic
{
    public sealed class Journeys
    {
        private static Dictionary<object, ItemJourney<object>> PointsOfInterest { get; } = new Dictionary<object, ItemJourney<object>>();

        public static void AddPointOfInterest<T>(object obj, object poi) where T : class
        {
            // Dictionary.ContainsKey throws ArgumentNullException on a null key, so callers must
            // not pass null here.
            if (!PointsOfInterest.ContainsKey(obj))
            {
                PointsOfInterest.Add(obj, new ItemJourney<object> { EmailJourney = poi, InstanceCount = 1 });
            }
            else
            {
                PointsOfInterest[obj].InstanceCount++;
            }
        }

        public static bool Contains(object obj)
        {
            return PointsOfInterest.ContainsKey(obj);
        }

        /// <summary>
        /// Two adds then one remove leave the count at 1 and keep the entry; a second remove
        /// deletes it.
        /// </summary>
        public static void RemovePointOfInterest<T>(object obj) where T : class
        {
            if (obj != null)
            {
                if (PointsOfInterest.ContainsKey(obj))
                {
                    PointsOfInterest[obj].InstanceCount--;
                    if (PointsOfInterest[obj].InstanceCount == 0)
                    {
                        PointsOfInterest.Remove(obj);
                    }
                }
            }
        }

        /// <summary>
        /// With remove set, the entry is dropped whatever its count. A stored object that is not a
        /// T throws InvalidCastException; a null or unknown key returns default(T).
        /// </summary>
        public static T RetrievePointOfInterest<T>(object obj, bool remove = false)
        {
            if (obj != null)
            {
                if (PointsOfInterest.ContainsKey(obj))
                {
                    if (remove)
                    {
                        var emailJourney = (T)PointsOfInterest[obj].EmailJourney;
                        PointsOfInterest.Remove(obj);
                        return emailJourney;
                    }
                    return (T)PointsOfInterest[obj].EmailJourney;
                }
            }

            return default(T);
        }
    }
}
