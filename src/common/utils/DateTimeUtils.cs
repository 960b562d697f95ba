using System;

namespace BririRia.common.utils
{
    /// <summary>
    /// Timestamps in milliseconds since 1970-01-01 UTC, the form the server uses.
    /// </summary>
    public static class DateTimeUtils
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// A local time as milliseconds; null gives 0.
        /// </summary>
        public static long ConvertDateTimeToInt(DateTime? time)
        {
            if (time == null)
            {
                return 0;
            }
            return (long)(DateTime.SpecifyKind(time.Value, DateTimeKind.Local).ToUniversalTime() - Epoch).TotalMilliseconds;
        }

        /// <summary>
        /// Milliseconds back to local time.
        /// </summary>
        public static DateTime ConvertToDateTimeFromMillisecond(long millisecond)
        {
            return Epoch.AddMilliseconds(millisecond).ToLocalTime();
        }

        /// <summary>
        /// The first millisecond of the given day.
        /// </summary>
        public static long GetDateStartTimestamp(DateTime date)
        {
            return ConvertDateTimeToInt(date.Date);
        }

        /// <summary>
        /// The last millisecond of the given day.
        /// </summary>
        public static long GetDateEndTimestamp(DateTime date)
        {
            return ConvertDateTimeToInt(date.Date.AddDays(1)) - 1;
        }
    }
}
