/*
 * Computes the root mean square of a numeric sequence: the square root of the mean of the squares.
 * It returns null rather than throwing when the sequence is null or empty. Each overload counts
 * the items first and then enumerates again to average them, so a sequence that can be read only
 * once is still read twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SCADA.CommonLib.Helper
{
    public static class MathHelper
    {
       
        /// <summary>
        /// For {3, 4}, the squares 9 and 16 average to 12.5, and the square root of that is about
        /// 3.536.
        /// </summary>
        public static double? RMS(this IEnumerable<double> source)
        {
            if (source != null && source.Count() > 0)
            {
                return Math.Sqrt(source.Select(t => t * t).Average());
            }
            return null;
        }
        public static double? RMS(this IEnumerable<float> source)
        {
            if (source != null && source.Count() > 0)
            {
                return Math.Sqrt(source.Select(t => t * t).Average());
            }
            return null;
        }
        public static double? RMS(this IEnumerable<int> source)
        {
            if (source != null && source.Count() > 0)
            {
                // Casting to double before multiplying keeps the square of a large int or long
                // from overflowing integer arithmetic.
                return Math.Sqrt(source.Select(t => (double)t * t).Average());
            }
            return null;
        }
        public static double? RMS(this IEnumerable<long> source)
        {
            if (source != null && source.Count() > 0)
            {
                return Math.Sqrt(source.Select(t => (double)t * t).Average());
            }
            return null;
        }
        public static double? RMS(this IEnumerable<decimal> source)
        {
            if (source != null && source.Count() > 0)
            {
                // Squaring and averaging stay in decimal, and only the final mean is converted to
                // double for Math.Sqrt.
                return Math.Sqrt((double)source.Select(t => t * t).Average());
            }
            return null;
        }
    }
}
