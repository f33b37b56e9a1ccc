/*
 * Turns a count of milliseconds since the Unix epoch into a UTC DateTime, or into the server's
 * local time.
 */
using System;

namespace WcfFrimsLibrary
{
    /// <summary>
    /// Java epoch milliseconds (since 1970-01-01 UTC) to DateTime.
    /// </summary>
    public class DateTimeConvert
    {
        private static readonly DateTime JAVA_EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static DateTime ConvertJavaMiliSecondToUtcDateTime(long milliSecond)
        {
            return JAVA_EPOCH.AddMilliseconds(milliSecond);
        }

        public static DateTime ConvertJavaMiliSecondToLocalDateTime(long milliSecond)
        {
            // Example: 3600000 gives one hour past the epoch in UTC; ToLocalTime then adds the
            // server's offset, such as eight more hours on a UTC+8 machine.
            return ConvertJavaMiliSecondToUtcDateTime(milliSecond).ToLocalTime();
        }
    }
}
