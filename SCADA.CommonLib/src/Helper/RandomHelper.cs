/*
 * Supplies random integers, short strings, booleans and dates. It draws them from a Random
 * instance that each thread creates lazily on first use, seeded from a new GUID.
 */
using System;
using System.Text;

namespace SCADA.CommonLib.Helper
{
    public class RandomHelper
    {
        [ThreadStatic]
        static Random m_random;

        /// <summary>
        /// The ThreadStatic field gives each thread its own instance, so no two threads ever share
        /// a Random. The GUID-based seed keeps instances created at the same moment from producing
        /// the same values.
        /// </summary>
        static Random _random =>m_random= m_random ?? new Random(Guid.NewGuid().GetHashCode()); 

        public static int Next(int minValue, int maxValue)
        {
            return _random.Next(minValue, maxValue);
        }

        public static string NextStr(int len)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < len; i++)
            {
                // The upper bound of Next is exclusive, so each character has a code from 97
                // through 121.
                sb.Append((char)Next(97, 122));
            }
            return sb.ToString();
        }

        public static bool NextBool()
        {
            // Next(1, 10) yields a number from 1 to 9. Five of those nine values are odd, so the
            // result is true with odds of 5 in 9.
            return _random.Next(1, 10) % 2 == 1;
        }

        public static DateTime NextDateTime(DateTime minDate, DateTime maxDate)
        {
            var span = maxDate - minDate;
            double ts = span.TotalSeconds;
            // Gives whole seconds from 0 up to, but not including, ts past minDate.
            return minDate.AddSeconds(Math.Floor(_random.NextDouble() * ts));
        }
    }
}
