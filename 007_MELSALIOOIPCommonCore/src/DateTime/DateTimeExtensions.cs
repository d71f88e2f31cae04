/*
 * Converts between Unix time in seconds and DateTime values. The epoch is midnight, 1 January
 * 1970, UTC.
 */
using System;

namespace MELSALIO.OIP.Common.Core.DateTime
{
    public static class DateTimeExtensions
    {
        public static System.DateTime FromUnixTimeSeconds(this long unixTime)
        {
            // The result has DateTimeKind.Utc.
            var epoch = new System.DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return epoch.AddSeconds(unixTime);
        }

        public static long ToUnixTimeSeconds(this System.DateTime dateTime)
        {
            var epoch = new System.DateTime(1970, 1, 1, 0, 0, 0, 0, DateTimeKind.Utc);
            // ToUniversalTime treats a value of Unspecified kind as local time before the epoch is
            // subtracted.
            var dateTicks = (dateTime.ToUniversalTime() - epoch).Ticks;
            // Integer division truncates toward zero, so 1.5 seconds before the epoch gives -1,
            // not -2.
            return dateTicks / System.TimeSpan.TicksPerSecond;
        }
    }
}
