/*
 * Holds one registered journey object and its registration count.
 */
namespace Obrabex.Sdx.Office.Outlook.Analytic.Journey
{
    internal class ItemJourney<T>
    {
        public int InstanceCount { get; set; }

        public T EmailJourney { get; set; }
    }
}
