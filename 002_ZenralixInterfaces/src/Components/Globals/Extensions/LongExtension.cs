/*
 * Formats long values for display: it renders byte counts as grouped B/KB/MB/GB text and reads
 * several tick, second and millisecond encodings as DateTime values or text. The last-sync
 * formatters read four shared, settable labels and decide between today and yesterday against a
 * nowDate that the caller supplies. Three of the methods scale their input to eighteen digits
 * before using it as DateTime ticks.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text;

namespace Zenralix.Interfaces.Components.Globals.Extensions
{
    [ExcludeFromCodeCoverage]
    public static class LongExtension
    {
        private const int DefaultBlockSize = 1024;
        private const int DefaultSuffixSize = 3;
        private const long TicksInSecond = 10000000;

        /// <summary>
        /// These labels are static and read on every call, so replacing one changes the output for
        /// all later callers.
        /// </summary>
        public static string LastSyncStr { get; set; } = "Last sync";

        public static string NotSynchronizedStr { get; set; } = "Not synchronized";

        public static string TodayStr { get; set; } = "Today";

        public static string YesterdayStr { get; set; } = "Yesterday";

        public static string ToFormatStorageSize(this long size)
        {
            var suffix = " B";
            // Integer division truncates at each step: 5,000,000 becomes 4,882 KB and then 4 MB,
            // and anything of 1024 GB or more stays in GB.
            if (Math.Abs(size) >= DefaultBlockSize)
            {
                suffix = " KB";
                size /= DefaultBlockSize;
                if (Math.Abs(size) >= DefaultBlockSize)
                {
                    suffix = " MB";
                    size /= DefaultBlockSize;
                    if (Math.Abs(size) >= DefaultBlockSize)
                    {
                        suffix = " GB";
                        size /= DefaultBlockSize;
                    }
                }
            }

            var bytesString = new StringBuilder(size.ToString());
            // Commas are inserted from the right every three digits, and working from the highest
            // index down keeps the lower indices valid, so 1234567 becomes "1,234,567".
            for (var i = bytesString.Length - DefaultSuffixSize; i > 0; i -= DefaultSuffixSize)
            {
                bytesString.Insert(i, ',');
            }

            bytesString.Append(suffix);
            return bytesString.ToString();
        }

        public static string ToFormat(this long ticks, string format)
        {
            var firstDate = new DateTime(2001, 1, 1, 0, 0, 0);
            // ticks count TicksInSecond per second from 2001-01-01, so 864000000000 lands on
            // 2001-01-02 00:00. ToLocalTime treats this unspecified-kind value as UTC.
            var dateTime = firstDate.AddSeconds(ticks / (TicksInSecond * 1.0d));
            const string languageCode = "en-GB";
            var cultureInfo = CultureInfo.GetCultureInfo(languageCode);
            return dateTime.ToLocalTime().ToString(format, cultureInfo);
        }

        public static string ToLastSyncDateFormat(this long lastSyncTicks, DateTime nowDate)
        {
            // Zero must be caught here, both as "never synced" and because Log10(0) is negative
            // infinity.
            if (lastSyncTicks == 0)
            {
                return NotSynchronizedStr;
            }

            // The value is scaled up to 18 digits: a 10-digit 6,380,000,000 gets power 8 and
            // becomes 638,000,000,000,000,000 ticks.
            var power = 18 - Math.Floor(Math.Log10(lastSyncTicks) + 1);
            var convertConstant = (long)Math.Pow(10, power);
            var convertTicks = new DateTime(lastSyncTicks * convertConstant);
            if (convertTicks.Year == nowDate.Year
                && convertTicks.Month == nowDate.Month
                && convertTicks.Day == nowDate.Day)
            {
                return $"{LastSyncStr}: {TodayStr} {convertTicks:HH:mm}";
            }

            // Comparing dates after adding a day also handles month and year edges, such as 31 Dec
            // against 1 Jan.
            if (convertTicks.Date.AddDays(1) == nowDate.Date)
            {
                return $"{LastSyncStr}: {YesterdayStr} {convertTicks:HH:mm}";
            }

            // Older dates use day and short month in the current culture, for example "5 Mar
            // 14:07".
            return $"{LastSyncStr}: {convertTicks:d MMM HH:mm}";
        }

        /// <summary>
        /// Uses the same scaling and today/yesterday rules as ToLastSyncDateFormat but drops the
        /// LastSyncStr prefix. The compiler chooses between this and ToFormat(long, string) by the
        /// type of the second argument.
        /// </summary>
        public static string ToFormat(this long lastSyncTicks, DateTime nowDate)
        {
            if (lastSyncTicks == 0)
            {
                return NotSynchronizedStr;
            }

            double power = 18 - Math.Floor(Math.Log10(lastSyncTicks) + 1);
            long convertConstant = (long)Math.Pow(10, power);
            DateTime convertTicks = new DateTime(lastSyncTicks * convertConstant);
            if (convertTicks.Year == nowDate.Year
                && convertTicks.Month == nowDate.Month
                && convertTicks.Day == nowDate.Day)
            {
                return $"{TodayStr} {convertTicks:HH:mm}";
            }

            if (convertTicks.Date.AddDays(1) == nowDate.Date)
            {
                return $"{YesterdayStr} {convertTicks:HH:mm}";
            }

            return $"{convertTicks:d MMM HH:mm}";
        }

        public static DateTime ToDateTime(this long ticks)
        {
            // Uses the same 18-digit scaling, so 638 and 638,000 both become
            // 638,000,000,000,000,000 ticks.
            var power = 18 - Math.Floor(Math.Log10(ticks) + 1);
            var convertConstant = (long)Math.Pow(10, power);
            return new DateTime(ticks * convertConstant);
        }

        /// <summary>
        /// Milliseconds since 1970-01-01 00:00 UTC to a UTC DateTime, e.g. 86400000 gives
        /// 1970-01-02 00:00 UTC.
        /// </summary>
        public static DateTime FromUnixTimestamp(this long milliseconds)
        {
            return DateTime.UnixEpoch.AddMilliseconds(milliseconds);
        }

        public static DateTime PortalToDateTime(this long seconds)
        {
            DateTime dateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            try 
            {
                // The value is tried as seconds first. A value such as 1,700,000,000,000 is far
                // past DateTime's range as seconds, so AddSeconds throws and the value is read as
                // milliseconds instead.
                dateTime = dateTime.AddSeconds(seconds);
                dateTime = dateTime.ToLocalTime();
            }
            catch (ArgumentOutOfRangeException) 
            {
                // dateTime still holds the epoch here, because the failed AddSeconds never
                // assigned it.
                dateTime = dateTime.AddMilliseconds(seconds).ToLocalTime();
            }
            return dateTime;
        }
    }
}
