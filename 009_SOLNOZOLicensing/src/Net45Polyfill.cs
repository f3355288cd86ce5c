/*
 * Supplies Unix-time seconds for a DateTimeOffset through an extension method, which License uses
 * when it encodes dates into its signing data.
 */
using System;

namespace SOLNOZO.Licensing
{
    internal static class Net45Polyfill
    {
        private const int DaysPerYear = 365;
        private const int DaysPer4Years = DaysPerYear * 4 + 1;       // 1461
        private const int DaysPer100Years = DaysPer4Years * 25 - 1;  // 36524
        private const int DaysPer400Years = DaysPer100Years * 4 + 1; // 146097

        /// <summary>
        /// This is 719162 days, from 1 January of year 1 to 1 January 1970.
        /// </summary>
        internal const int DaysTo1970 = DaysPer400Years * 4 + DaysPer100Years * 3 + DaysPer4Years * 17 + DaysPerYear; // 719,162

        private const long UnixEpochTicks = DaysTo1970 * TimeSpan.TicksPerDay;
        private const long UnixEpochSeconds = UnixEpochTicks / TimeSpan.TicksPerSecond;

        public static long ToUnixTimeSeconds(this DateTimeOffset offset)
        {
            // Takes the seconds since year 1 in UTC and subtracts the epoch. For example,
            // 1970-01-01 00:00:05 UTC gives 5.
            return offset.UtcDateTime.Ticks / TimeSpan.TicksPerSecond - UnixEpochSeconds;
        }
    }
}
