/*
 * Static helpers for a data migrator that read database date values, format times as ISO 8601 or
 * SQL text, parse timestamp text as UTC, and work out day overlaps and the first date of a week,
 * month or year. The nullable ToSqlString overloads do the formatting, and the non-nullable
 * overloads delegate to them. GetDateDuration builds on GetMinTime and GetMaxTime.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ManicTime.Client.Win.Migrator.Infrastructure
{
    public static class DateTimeHelper
    {
        /// <summary>
        /// FFFFFFF drops trailing zero fraction digits, and drops the dot when all are zero; K
        /// writes the offset, such as +02:00.
        /// </summary>
        private const string Iso8601Format = "yyyy'-'MM'-'dd'T'HH':'mm':'ss.FFFFFFFK";

        /// <summary>
        /// A date and time value as the database gives it, a DateTime or its invariant text.
        /// </summary>
        public static DateTime FromDatabaseDateTime(object value)
        {
            return Convert.ToDateTime(value, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// DateTime comparison looks only at ticks and ignores Kind.
        /// </summary>
        public static DateTime GetMinTime(DateTime time1, DateTime time2)
        {
            return time1 < time2
                ? time1
                : time2;
        }

        public static DateTime GetMaxTime(DateTime time1, DateTime time2)
        {
            return time1 > time2
                ? time1
                : time2;
        }

        public static DateTimeOffset CreateDateTimeOffset(DateTime localTime, DateTime utcTime)
        {
            // The offset is local minus UTC: local 14:00 with UTC 12:00 gives +02:00. The
            // constructor throws if the offset is not in whole minutes or goes beyond fourteen
            // hours.
            return new DateTimeOffset(localTime,
                localTime - utcTime);
        }

        public static string FormatIso8601(this DateTimeOffset time)
        {
            return time.ToString(Iso8601Format,
                System.Globalization.CultureInfo.InvariantCulture);
        }

        public static string ToSqlString(this DateTime time)
        {
            return ((DateTime?)time).ToSqlString();
        }

        public static string ToSqlString(this DateTime? time)
        {
            if (!time.HasValue)
            {
                throw new ArgumentException("Time cannot be null.");
            }

            // fffffff always writes seven fraction digits, so 10:05:03.5 becomes 10:05:03.5000000.
            return string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "{0:yyyy-MM-dd' 'HH:mm:ss.fffffff}", time);
        }

        public static string ToSqlString(this DateTimeOffset time)
        {
            return ((DateTimeOffset?)time).ToSqlString();
        }

        public static string ToSqlString(this DateTimeOffset? time)
        {
            if (!time.HasValue)
            {
                throw new ArgumentException("Time cannot be null.");
            }

            // No offset is written, so the text holds the offset's own wall-clock time.
            return string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "{0:yyyy-MM-dd' 'HH:mm:ss.fffffff}", time);
        }

        public static DateTime ParseJsonDateTime(this string time)
        {
            // AssumeUniversal reads text without an offset as UTC. AdjustToUniversal turns any
            // other offset into UTC, so the result's Kind is Utc.
            if (DateTime.TryParseExact(time, "yyyy-MM-dd' 'HH:mm:ss.FFFFFFFK",
                System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.AssumeUniversal | System.Globalization.DateTimeStyles.AdjustToUniversal,
                out var result))
            {
                return result;
            }

            // This accepts any other form the invariant culture can read, with the same UTC rules.
            // It throws FormatException if the text still cannot be parsed.
            return DateTime.Parse(time,
                System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.AssumeUniversal | System.Globalization.DateTimeStyles.AdjustToUniversal);
        }

        public static DateTimeOffset ParseJsonDateTimeOffset(this string time)
        {
            // Because of AdjustToUniversal, a successful parse yields an offset of zero.
            if (DateTimeOffset.TryParseExact(time, "yyyy-MM-dd' 'HH:mm:ss.FFFFFFFK",
                System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.AssumeUniversal | System.Globalization.DateTimeStyles.AdjustToUniversal,
                out var result))
            {
                return result;
            }

            return DateTimeOffset.Parse(time,
                System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.AssumeUniversal | System.Globalization.DateTimeStyles.AdjustToUniversal);
        }

        public static TimeSpan GetDateDuration(this DateTime date,
            DateTime startTime, DateTime endTime)
        {
            // This clips the interval to the calendar day of date. For a start at 22:00 and an end
            // at 03:00 the next day, the result is 24:00 − 22:00 = 2 hours. An interval that
            // misses the day gives a negative span.
            var maxStartTime = GetMaxTime(date.Date, startTime);
            var minEndTime = GetMinTime(date.Date.AddDays(1), endTime);
            return minEndTime - maxStartTime;
        }

        public static IEnumerable<DateTime> GetDatesBetween(DateTime start,
            DateTime end, DayOfWeek[] daysOfWeek)
        {
            // end is inclusive, and start keeps its time of day. With a start at 10:00 and an end
            // at 09:00 on the third day, only two dates come out. A null daysOfWeek lets every day
            // through.
            for (var d = start;
                d <= end;
                d = d.AddDays(1))
            {
                if (daysOfWeek != null)
                {
                    if (daysOfWeek.Contains(d.DayOfWeek) == false)
                    {
                        continue;
                    }
                }

                yield return d;
            }
        }

        public static DateTime GetWeekFirstDate(this DateTime date,
            DayOfWeek firstDayOfWeek)
        {
            switch (date.DayOfWeek)
            {
                case DayOfWeek.Sunday:
                    if (firstDayOfWeek == DayOfWeek.Sunday)
                    {
                        return date.Date;
                    }
                    
                    break;
            }

            int value;
            // DayOfWeek runs from Sunday = 0 to Saturday = 6. From Wednesday (3) with a Monday (1)
            // first day, the code steps back 2 days. With a Saturday (6) first day, it steps back
            // 7 − (6 − 3) = 4 days.
            if (firstDayOfWeek <= date.DayOfWeek)
            {
                value = date.DayOfWeek - firstDayOfWeek;
            }
            else
            {
                value = 7 - (firstDayOfWeek - date.DayOfWeek);
            }

            return date.AddDays(-value)
                .Date;
        }

        public static DateTime GetMonthFirstDate(this DateTime date)
        {
            // The time of day is dropped, and Kind becomes Unspecified.
            return new DateTime(date.Year, date.Month, 1);
        }

        public static DateTimeOffset GetMonthFirstDate(this DateTimeOffset date)
        {
            // The implicit conversion treats the Unspecified DateTime as local time, so the result
            // carries the machine's local offset, not the offset of date.
            return new DateTime(date.Year, date.Month, 1);
        }

        public static DateTime GetYearFirstDate(this DateTime date)
        {
            return new DateTime(date.Year, 1, 1);
        }
    }
}
