/*
 * Limits a value to min..max; 5 clamped to 0..3 gives 3.
 */
using System;

namespace EldeVia.Extensions
{
    public static class DoubleExtensions
    {
        public static double Clamp(this double self, double min, double max)
        {
            return Math.Min(max, Math.Max(self, min));
        }
    }
}
