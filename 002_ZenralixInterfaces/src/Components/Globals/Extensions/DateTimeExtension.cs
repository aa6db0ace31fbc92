using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace Zenralix.Interfaces.Components.Globals.Extensions
{
    /// <summary>
    /// Date formatting for stored and sent values, and period boundaries for the script date
    /// helpers. Boundaries keep the Kind of the input; an end is the last tick of its period.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public static class DateTimeExtension
    {
        /// <summary>
        /// The date format of field values and server data, e.g. "2024-03-05 14:07:09 +03:00".
        /// StringExtension.ToDateTime reads it back to the same instant.
        /// </summary>
        public const string ZenralixFormat = "yyyy-MM-dd HH:mm:ss zzz";

        /// <summary>
        /// Culture-invariant text in ZenralixFormat. The offset is that of the value's Kind: +00:00
        /// for UTC, the device offset for local and unspecified values.
        /// </summary>
        public static string ToZenralixFormatString(this DateTime dateTime)
        {
            return dateTime.ToString(ZenralixFormat, CultureInfo.InvariantCulture);
        }

        public static bool IsDefault(this DateTime dateTime)
        {
            return dateTime == default;
        }

        public static DateTime StartOfMinute(this DateTime dateTime)
        {
            return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, 0, dateTime.Kind);
        }

        public static DateTime EndOfMinute(this DateTime dateTime)
        {
            return dateTime.StartOfMinute().AddMinutes(1).AddTicks(-1);
        }

        public static DateTime StartOfHour(this DateTime dateTime)
        {
            return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, 0, 0, dateTime.Kind);
        }

        public static DateTime EndOfHour(this DateTime dateTime)
        {
            return dateTime.StartOfHour().AddHours(1).AddTicks(-1);
        }

        public static DateTime StartOfDay(this DateTime dateTime)
        {
            return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, 0, 0, 0, dateTime.Kind);
        }

        public static DateTime EndOfDay(this DateTime dateTime)
        {
            return dateTime.StartOfDay().AddDays(1).AddTicks(-1);
        }

        /// <summary>
        /// Midnight of the latest firstDayOfWeek on or before the date.
        /// </summary>
        public static DateTime StartOfWeek(this DateTime dateTime, DayOfWeek firstDayOfWeek = DayOfWeek.Monday)
        {
            var daysSinceStart = (7 + (dateTime.DayOfWeek - firstDayOfWeek)) % 7;
            return dateTime.StartOfDay().AddDays(-daysSinceStart);
        }

        public static DateTime EndOfWeek(this DateTime dateTime, DayOfWeek firstDayOfWeek = DayOfWeek.Monday)
        {
            return dateTime.StartOfWeek(firstDayOfWeek).AddDays(7).AddTicks(-1);
        }

        public static DateTime StartOfMonth(this DateTime dateTime)
        {
            return new DateTime(dateTime.Year, dateTime.Month, 1, 0, 0, 0, dateTime.Kind);
        }

        public static DateTime EndOfMonth(this DateTime dateTime)
        {
            return dateTime.StartOfMonth().AddMonths(1).AddTicks(-1);
        }

        /// <summary>
        /// Quarters start in January, April, July and October.
        /// </summary>
        public static DateTime StartOfQuarter(this DateTime dateTime)
        {
            var firstMonth = (dateTime.Month - 1) / 3 * 3 + 1;
            return new DateTime(dateTime.Year, firstMonth, 1, 0, 0, 0, dateTime.Kind);
        }

        public static DateTime EndOfQuarter(this DateTime dateTime)
        {
            return dateTime.StartOfQuarter().AddMonths(3).AddTicks(-1);
        }

        public static DateTime StartOfYear(this DateTime dateTime)
        {
            return new DateTime(dateTime.Year, 1, 1, 0, 0, 0, dateTime.Kind);
        }

        public static DateTime EndOfYear(this DateTime dateTime)
        {
            return dateTime.StartOfYear().AddYears(1).AddTicks(-1);
        }
    }
}
