using System;
using System.Collections.Generic;

namespace SCADA.CommonLib.Helper
{
    /// <summary>
    /// 日期时间通过助手
    /// </summary>
    public static class DateTimeHelper
    {
        /// <summary>
        /// 分钟
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public static List<TimeSection> GetMinutes(DateTime startTime, DateTime endTime)
        {
            return GetTimeIntervals(startTime, endTime, DateInterval.Minute);
        }

        /// <summary>
        /// 分钟
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <param name="shiftTimeSpan"></param>
        /// <returns></returns>
        public static List<TimeSection> GetMinutes(DateTime startTime, DateTime endTime, TimeSpan shiftTimeSpan = default(TimeSpan))
        {
            // A two-argument call binds to the overload above, because C# prefers the candidate
            // that needs no default argument. Both overloads produce an unshifted split.
            return GetTimeIntervals(startTime, endTime, DateInterval.Minute, shiftTimeSpan);
        }

        /// <summary>
        /// 十分钟
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public static List<TimeSection> GetTenMinutes(DateTime startTime, DateTime endTime)
        {
            return GetTimeIntervals(startTime, endTime, DateInterval.TenMinute);
        }

        /// <summary>
        /// 十分钟
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <param name="shiftTimeSpan"></param>
        /// <returns></returns>
        public static List<TimeSection> GetTenMinutes(DateTime startTime, DateTime endTime, TimeSpan shiftTimeSpan = default(TimeSpan))
        {
            return GetTimeIntervals(startTime, endTime, DateInterval.TenMinute, shiftTimeSpan);
        }

        /// <summary>
        /// 15分钟
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public static List<TimeSection> GetQuarters(DateTime startTime, DateTime endTime)
        {
            return GetTimeIntervals(startTime, endTime, DateInterval.Quarter);
        }

        /// <summary>
        /// 15分钟
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <param name="shiftTimeSpan"></param>
        /// <returns></returns>
        public static List<TimeSection> GetQuarters(DateTime startTime, DateTime endTime, TimeSpan shiftTimeSpan = default(TimeSpan))
        {
            return GetTimeIntervals(startTime, endTime, DateInterval.Quarter, shiftTimeSpan);
        }

        /// <summary>
        /// 半小时
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public static List<TimeSection> GetHalfHours(DateTime startTime, DateTime endTime)
        {
            return GetTimeIntervals(startTime, endTime, DateInterval.HalfHour);
        }

        /// <summary>
        /// 半小时
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <param name="shiftTimeSpan"></param>
        /// <returns></returns>
        public static List<TimeSection> GetHalfHours(DateTime startTime, DateTime endTime, TimeSpan shiftTimeSpan = default(TimeSpan))
        {
            return GetTimeIntervals(startTime, endTime, DateInterval.HalfHour, shiftTimeSpan);
        }

        /// <summary>
        /// 小时
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="shiftTimeSpan"></param>
        /// <returns></returns>
        public static List<TimeSection> GetHours(DateTime startTime, DateTime shiftTimeSpan)
        {
            // The second argument is passed on as the end time, and the shift is zero.
            return GetHours(startTime, shiftTimeSpan, default(TimeSpan));
        }

        /// <summary>
        /// 小时
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <param name="shiftTimeSpan"></param>
        /// <returns></returns>
        public static List<TimeSection> GetHours(DateTime startTime, DateTime endTime, TimeSpan shiftTimeSpan = default(TimeSpan))
        {
            return GetTimeIntervals(startTime, endTime, DateInterval.Hour, shiftTimeSpan);
        }

        /// <summary>
        /// 2小时
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public static List<TimeSection> GetTwoHours(DateTime startTime, DateTime endTime)
        {
            return GetTwoHours(startTime, endTime, default(TimeSpan));
        }

        /// <summary>
        /// 2小时
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <param name="shiftTimeSpan"></param>
        /// <returns></returns>
        public static List<TimeSection> GetTwoHours(DateTime startTime, DateTime endTime, TimeSpan shiftTimeSpan = default(TimeSpan))
        {
            return GetTimeIntervals(startTime, endTime, DateInterval.TowHour, shiftTimeSpan);
        }

        /// <summary>
        /// 天
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public static List<TimeSection> GetDays(DateTime startTime, DateTime endTime)
        {
            return GetTimeIntervals(startTime, endTime, DateInterval.Day);
        }

        /// <summary>
        /// 天
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <param name="shiftTimeSpan"></param>
        /// <returns></returns>
        public static List<TimeSection> GetDays(DateTime startTime, DateTime endTime, TimeSpan shiftTimeSpan = default(TimeSpan))
        {
            return GetTimeIntervals(startTime, endTime, DateInterval.Day, shiftTimeSpan);
        }

        /// <summary>
        /// 周
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public static List<TimeSection> GetWeeks(DateTime startTime, DateTime endTime)
        {
            return GetTimeIntervals(startTime, endTime, DateInterval.Week);
        }

        /// <summary>
        /// 周
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <param name="shiftTimeSpan"></param>
        /// <returns></returns>
        public static List<TimeSection> GetWeeks(DateTime startTime, DateTime endTime, TimeSpan shiftTimeSpan)
        {
            return GetTimeIntervals(startTime, endTime, DateInterval.Week, shiftTimeSpan);
        }

        /// <summary>
        /// 月
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public static List<TimeSection> GetMonths(DateTime startTime, DateTime endTime)
        {
            return GetTimeIntervals(startTime, endTime, DateInterval.Month);
        }

        /// <summary>
        /// 月
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <param name="shiftTimeSpan"></param>
        /// <returns></returns>
        public static List<TimeSection> GetMonths(DateTime startTime, DateTime endTime, TimeSpan shiftTimeSpan)
        {
            return GetTimeIntervals(startTime, endTime, DateInterval.Month, shiftTimeSpan);
        }

        /// <summary>
        /// 全年
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public static List<TimeSection> GetYears(DateTime startTime, DateTime endTime)
        {
            return GetTimeIntervals(startTime, endTime, DateInterval.Year);
        }

        /// <summary>
        /// 全年
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <param name="shiftTimeSpan"></param>
        /// <returns></returns>
        public static List<TimeSection> GetYears(DateTime startTime, DateTime endTime, TimeSpan shiftTimeSpan)
        {
            return GetTimeIntervals(startTime, endTime, DateInterval.Year, shiftTimeSpan);
        }

        public static List<TimeSection> GetTimeIntervals(DateTime startTime, DateTime endTime, DateInterval timeUnit)
        {
            return GetTimeIntervals(startTime, endTime, timeUnit, new TimeSpan(0));
        }

        /// <summary>
        /// Splits the range into back-to-back sections of one unit each. The start is first cut
        /// down to the unit's boundary, then shifted, then aligned for the week and sub-hour units.
        /// Sections are added while their start is before endTime, so the last one can end after
        /// endTime. If the aligned start is at or after endTime, the list is empty.
        /// </summary>
        public static List<TimeSection> GetTimeIntervals(DateTime startTime, DateTime endTime, DateInterval timeUnit, TimeSpan shiftTimeSpan)
        {
            // Each format zeroes the fields below the unit when the start is printed. The
            // minute-based units keep the minute here and are cut down to 10, 15 or 30 further
            // down. Week is cut to midnight, and the day is then moved back to Sunday.
            var formatDic = new Dictionary<DateInterval, string>
            {
                { DateInterval.Minute, "yyyy-MM-dd HH:mm:00" },
                { DateInterval.TenMinute, "yyyy-MM-dd HH:mm:00" },
                { DateInterval.Quarter, "yyyy-MM-dd HH:mm:00" },
                { DateInterval.HalfHour, "yyyy-MM-dd HH:mm:00" },
                { DateInterval.Hour, "yyyy-MM-dd HH:00:00" },
                { DateInterval.TowHour, "yyyy-MM-dd HH:00:00" },
                { DateInterval.Week, "yyyy-MM-dd 00:00:00" },
                { DateInterval.Day, "yyyy-MM-dd 00:00:00" },
                { DateInterval.Month, "yyyy-MM-01 00:00:00" },
                { DateInterval.Year, "yyyy-01-01 00:00:00" }
            };
            // Formatting and parsing both use the current culture, so the round trip depends on
            // it. The shift is added to the truncated start, so a Day split with an 8-hour shift
            // runs from 08:00 to 08:00.
            var currentTime = Convert.ToDateTime(startTime.ToString(formatDic[timeUnit])) + shiftTimeSpan;
            // DayOfWeek counts Sunday as 0, so a Wednesday moves back 3 days. The weekday is taken
            // after the shift, so whole days in the shift are aligned away again.
            if (timeUnit == DateInterval.Week) currentTime = currentTime.AddDays(-1 * (int)currentTime.DayOfWeek);
            // Alignment runs after the shift, so any shift minutes that are not a multiple of the
            // unit are removed again.
            if (timeUnit == DateInterval.TenMinute) currentTime = currentTime.AddMinutes(-1 * (currentTime.Minute % 10));
            // For example, 10:37 plus a 5-minute shift is 10:42, which becomes 10:30.
            if (timeUnit == DateInterval.Quarter) currentTime = currentTime.AddMinutes(-1 * (currentTime.Minute % 15));
            if (timeUnit == DateInterval.HalfHour) currentTime = currentTime.AddMinutes(-1 * (currentTime.Minute % 30));

            var dateTimeList = new List<TimeSection>();
            while (currentTime < endTime)
            {
                // TimeFlag always equals the section start.
                var timeSection = new TimeSection() { TimeFlag = currentTime, StartTime = currentTime };
                switch (timeUnit)
                {
                    case DateInterval.Minute:
                        timeSection.EndTime = currentTime.AddMinutes(1);
                        break;

                    case DateInterval.TenMinute:
                        timeSection.EndTime = currentTime.AddMinutes(10);
                        break;

                    case DateInterval.Quarter:
                        timeSection.EndTime = currentTime.AddMinutes(15);
                        break;

                    case DateInterval.HalfHour:
                        timeSection.EndTime = currentTime.AddMinutes(30);
                        break;

                    case DateInterval.Hour:
                        timeSection.EndTime = currentTime.AddHours(1);
                        break;

                    case DateInterval.TowHour:
                        timeSection.EndTime = currentTime.AddHours(2);
                        break;

                    case DateInterval.Day:
                        timeSection.EndTime = currentTime.AddDays(1);
                        break;

                    case DateInterval.Week:
                        timeSection.EndTime = currentTime.AddDays(7);
                        break;

                    // AddMonths clamps to the last day of the month. If a shift moves the start to
                    // the 31st, the next section starts on the 28th or 29th, and later sections
                    // keep that day.
                    case DateInterval.Month:
                        timeSection.EndTime = currentTime.AddMonths(1);
                        break;

                    case DateInterval.Year:
                        timeSection.EndTime = currentTime.AddYears(1);
                        break;
                }
                dateTimeList.Add(timeSection);
                // The next section starts exactly where this one ends, so sections never overlap
                // or leave gaps.
                currentTime = timeSection.EndTime;
            }

            return dateTimeList;
        }
        /// <summary>
        /// 返回输入时间当天的0点
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static DateTime ToDayStart(this DateTime value)
        {
            // Subtracting TimeOfDay keeps the Kind of the input; 18:45 becomes 00:00 of the same
            // day.
            return value - value.TimeOfDay;
        }

        /// <summary>
        /// 返回输入时间的次日的0点
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static DateTime ToDayEnd(this DateTime value)
        {
            // This is an exclusive end at midnight of the next day, so a day is the half-open
            // range from ToDayStart up to ToDayEnd.
            return (value - value.TimeOfDay).AddDays(1);
        }

        /// <summary>
        /// 返回输入时间所在周周日的0点
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static DateTime ToWeekStart(this DateTime value)
        {
            // Weeks start on Sunday because DayOfWeek counts Sunday as 0; a Saturday goes back 6
            // days.
            return (value - value.TimeOfDay).AddDays((int)value.DayOfWeek * -1);
        }

        /// <summary>
        /// 返回输入时间下周日的0点
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static DateTime ToWeekEnd(this DateTime value)
        {
            // The result is always 7 days after ToWeekStart, so a Sunday input gives the following
            // Sunday, not itself.
            return (value - value.TimeOfDay).AddDays(7 + (int)value.DayOfWeek * -1);
        }

        /// <summary>
        /// 返回输入时间所在月的0点
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static DateTime ToMonthStart(this DateTime value)
        {
            // Moves back Day - 1 days, so the 15th goes back 14 days to the 1st.
            return (value - value.TimeOfDay).AddDays(-1 * (value.Day - 1));
        }

        /// <summary>
        /// 返回输入时间次月1日的0点
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static DateTime ToMonthEnd(this DateTime value)
        {
            var lastDayTemp = (value - value.TimeOfDay);
            // Stepping to the 1st before AddMonths avoids clamping. The 31st plus one month would
            // land between the 28th and 30th, while the 1st always lands on the 1st.
            lastDayTemp = lastDayTemp.AddDays(-1 * (value.Day - 1));
            return lastDayTemp.AddMonths(1);
        }

        /// <summary>
        /// 返回输入时间所在年的开始日期时间
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static DateTime ToYearStart(this DateTime value)
        {
            // This builds a new value, so the result's Kind is Unspecified whatever the input's
            // Kind, unlike the day, week and month helpers.
            return new DateTime(value.Year, 1, 1);
        }

        /// <summary>
        /// 返回输入时间次年1月1日的0点
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static DateTime ToYearEnd(this DateTime value)
        {
            return new DateTime(value.Year, 1, 1).AddYears(1);
        }

        /// <summary>
        /// 将日期时间转换为特定日期时间字符串形式
        /// </summary>
        /// <param name="value">日期时间对象</param>
        /// <param name="formatString">日期时间格式化样式</param>
        /// <returns>日期时间的特定字符串格式</returns>
        public static string Format(this DateTime value, string formatString = "yyyy-MM-dd HH:mm:ss")
        {
            return value.ToString(formatString);
        }

        /// <summary>
        /// 将日期时间对象转换为指定的字符串格式
        /// </summary>
        /// <param name="value">日期时间对象</param>
        /// <returns>指定的字符串格式</returns>
        public static string FormatToDateTime(this DateTime value)
        {
            return value.ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>
        /// 将日期时间对象转换为指定的字符串格式
        /// </summary>
        /// <param name="value">日期时间对象</param>
        /// <returns>指定的字符串格式</returns>
        public static string FormatToDate(this DateTime value)
        {
            return value.ToString("yyyy-MM-dd");
        }

        /// <summary>
        /// c# DateTime 时间格式转换为Unix时间戳格式
        /// </summary>
        /// <param name="time"> DateTime时间格式</param>
        /// <returns>Unix时间戳格式</returns>
        public static long ConvertDateTimeInt(DateTime time)
        {
            // ConvertTime treats the Unspecified epoch as machine-local time and moves it into
            // China Standard Time, so the result counts milliseconds from that converted epoch.
            // FindSystemTimeZoneById throws TimeZoneNotFoundException if that zone id is not
            // present on the machine.
            var startTime = TimeZoneInfo.ConvertTime(new DateTime(1970, 1, 1), TimeZoneInfo.FindSystemTimeZoneById("China Standard Time"));
            var t = (time - startTime).TotalMilliseconds;
            return (long)t;
        }

        /// <summary>
        /// 时间戳转为C#格式时间
        /// </summary>
        /// <param name="timeStamp">Unix时间戳格式</param>
        /// <returns>C#格式时间</returns>
        public static DateTime UnixTimeToTime(long timeStamp)
        {
            // Counts from the same converted epoch as ConvertDateTimeInt. Negative stamps give
            // times before that epoch.
            var startTime = TimeZoneInfo.ConvertTime(new DateTime(1970, 1, 1), TimeZoneInfo.FindSystemTimeZoneById("China Standard Time"));
            return startTime.Add(TimeSpan.FromMilliseconds(timeStamp));
        }

        /// <summary>
        /// 时间戳转为C#格式时间
        /// </summary>
        /// <param name="timeStamp">Unix时间戳格式</param>
        /// <returns>C#格式时间</returns>
        public static DateTime UnixTimeToTime(string timeStamp)
        {
            var startTime = TimeZoneInfo.ConvertTime(new DateTime(1970, 1, 1), TimeZoneInfo.FindSystemTimeZoneById("China Standard Time"));
            // long.Parse uses the current culture and throws on null, non-numeric or out-of-range
            // text.
            return startTime.Add(TimeSpan.FromMilliseconds(long.Parse(timeStamp)));
        }

        /// <summary>
        /// 将c# DateTime时间格式转换为Unix时间戳格式
        /// </summary>
        /// <param name="time">时间</param>
        /// <returns>long</returns>
        public static long TimeToUnixTime(this DateTime time)
        {
            // Unlike the converters above, the epoch here is UTC.
            var startTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            if (startTime == DateTime.MinValue) return 0;
            // ToUniversalTime treats Local and Unspecified inputs as machine-local time. The cast
            // to long drops any fraction of a millisecond.
            var t = (time.ToUniversalTime() - startTime).TotalMilliseconds;
            return (long)t;
        }

        /// <summary>
        /// 转日期格式
        /// </summary>
        /// <param name="time"></param>
        /// <param name="format"></param>
        /// <returns></returns>
        public static string TimeFormat(this DateTime time, string format = "yyyy-MM-dd")
        {
            return time.ToString(format);
        }
    }
}
