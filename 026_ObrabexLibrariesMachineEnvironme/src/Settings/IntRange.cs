/*
 * Holds a minimum and maximum that UserSettings clamps values into inclusively; the constructor
 * rejects min >= max, so IntRange(5, 5) throws.
 */
using System;

namespace Obrabex.Libraries.MachineEnvironments.Settings
{
    public class IntRange
    {
        public IntRange(int min, int max)
        {
            if (min >= max)
            {
                throw new ArgumentOutOfRangeException("Min must be less that max");
            }

            Minimum = min;
            Maximum = max;
        }

        public int Minimum { get; }

        public int Maximum { get; }
    }
}
