/*
 * Tracks local time as the factory clock and maps it onto a list of work shifts. A one-second
 * timer writes DateTime.Now into ServerDate. The ServerDate setter compares the old and new values
 * and raises DateTimeChanged for the largest unit that changed, plus ClassChanged when the current
 * shift differs from the last one seen. The factory day begins at the earliest shift start, so
 * FactoryDate and the shift start and end dates all come from ServerDate minus that offset. Shift
 * lookup scans Classes in order on every read, so Classes must hold at least one shift and cover
 * every time of day.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SCADA.CommonLib.Helper;

namespace SCADA.CommonLib
{
    public class Schedual
    {
        /// <summary>
        /// Created on the first read of Instance and returned by every later read.
        /// </summary>
        private static Schedual schedual;

        /// <summary>
        /// Last shift recorded by the minute-change branch of the ServerDate setter. It starts
        /// null, so the first minute-only change always raises ClassChanged.
        /// </summary>
        private WorkShift _currentClasses;
        /// <summary>
        /// Holds the construction time until the timer first fires, one second after start.
        /// </summary>
        private DateTime _ServerDate = DateTime.Now;
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so the ServerDate setter and
        /// the code it starts run off the creating thread.
        /// </summary>
        private readonly System.Timers.Timer clock = new System.Timers.Timer(1000);

        private Schedual()
        {
            // ServerDate follows the local clock, updated every second.
            clock.Elapsed += (s, e) => ServerDate = DateTime.Now;
            clock.Start();
            // The default schedule is 07:30–19:30 and 19:30–07:30. The second shift crosses
            // midnight, so its Interday is 1, and together the two cover the whole day.
            Classes.Add(new WorkShift(new TimeSpan(7, 30, 0), new TimeSpan(19, 30, 0), "白班"));
            Classes.Add(new WorkShift(new TimeSpan(19, 30, 0), new TimeSpan(7, 30, 0), "夜班"));
        }

        public static Schedual Instance
        {
            get
            {
                if (schedual == null)
                    schedual = new Schedual();
                return schedual;
            }
        }

        /// <summary>
        /// Earliest StartTime in Classes, which is 07:30 with the defaults. OrderBy(...).First()
        /// throws InvalidOperationException when Classes is empty.
        /// </summary>
        private TimeSpan FactoryDayStartTimeSpan
        {
            get
            {
                return Classes.OrderBy(t => t.StartTime).First().StartTime;
            }
        }

        /// <summary>
        /// Start of the current shift on the factory day. For the night shift at 02:00 on day D,
        /// FactoryDate is D-1, so this gives D-1 19:30.
        /// </summary>
        public DateTime CurrentClassesStartDate
        {
            get
            {
                return FactoryDate + CurrentClasses.StartTime;
            }
        }
        /// <summary>
        /// Time of day cut to whole seconds, so milliseconds never move a shift boundary.
        /// </summary>
        public TimeSpan ServerDateTimeSpan
        {
            get
            {
                return new TimeSpan(ServerDate.Hour, ServerDate.Minute, ServerDate.Second);
            }
        }

        public WorkShift CurrentClasses
        {
            get
            {
                var index = GetCurrentClassesIndex();
                return Classes[index];
            }
        }

        /// <summary>
        /// Returns the first shift in list order that contains the current time, with the start
        /// excluded and the end included. With the defaults, 07:30:00 still maps to the night shift
        /// and 07:30:01 to the day shift. A same-day shift needs the time between its start and
        /// end; an overnight shift needs the time at or before its end, or after its start.
        /// </summary>
        private int GetCurrentClassesIndex()
        {
            for (int i = 0; i <= Classes.Count - 1; i++)
            {
                WorkShift p = Classes[i];
                if (ServerDateTimeSpan > p.StartTime && ServerDateTimeSpan <= p.EndTime && p.Interday == 0)
                    return i;
                else
                {
                    // Traced with the night shift (19:30–07:30): 02:00 passes the first test
                    // (before the start, not after the end), and 20:00 passes the second (after
                    // the end and after the start).
                    if ((ServerDateTimeSpan < p.StartTime && ServerDateTimeSpan <= p.EndTime) ||
                        (ServerDateTimeSpan >= p.EndTime && ServerDateTimeSpan > p.StartTime))
                    {
                        if (p.Interday == 1)
                            return i;
                    }
                }
            }
            // Reached when no shift covers the current time, for example when Classes has a gap or
            // is empty.
            throw new IndexOutOfRangeException("排班信息没有找到");
        }

        /// <summary>
        /// AddDays(Interday) moves the end of an overnight shift to the next calendar day, so the
        /// night shift of factory day D ends at D+1 07:30.
        /// </summary>
        public DateTime CurrentClassesEndDate
        {
            get
            {
                return (FactoryDate + CurrentClasses.EndTime).AddDays(CurrentClasses.Interday);
            }
        }

        /// <summary>
        /// After the last shift in the list, the index wraps to 0 on the next factory day: during
        /// the night shift of day D, the result is D+1 07:30. Each branch calls
        /// GetCurrentClassesIndex again.
        /// </summary>
        public DateTime? NextClassStartDate
        {
            get
            {
                if (GetCurrentClassesIndex() < (Classes.Count - 1))
                    return FactoryDate + Classes[GetCurrentClassesIndex() + 1].StartTime;
                else
                    return FactoryDate.AddDays(1) + Classes[GetCurrentClassesIndex() + 1 - Classes.Count].StartTime;

            }
        }

        /// <summary>
        /// Order matters, because the lookup and NextClassStartDate treat the list as the shifts in
        /// sequence through one factory day.
        /// </summary>
        public List<WorkShift> Classes { get; set; } = new List<WorkShift>();

        public DateTime ServerDate
        {
            get
            {
                return _ServerDate;
            }
            set
            {
                // Only one event is queued per update, for the largest unit that changed. A step
                // from 23:59:59 to 00:00:00 gives DayChanged alone, with no HourChanged or
                // MinuteChanged.
                if (value != _ServerDate)
                {
                    DateTime old = _ServerDate;
                    _ServerDate = value;
                    DateTimeChangedArgs eventArgs = null;
                    if (old.Day != value.Day)
                    {
                        eventArgs = new DateTimeChangedArgs() { ChangeType = DateTimeChangeType.DayChanged, TimeFlag = value };
                    }
                    else if (old.Hour != value.Hour)
                    {
                        eventArgs = new DateTimeChangedArgs() { ChangeType = DateTimeChangeType.HourChanged, TimeFlag = value };
                    }
                    else if (old.Minute != value.Minute)
                    {
                        eventArgs = new DateTimeChangedArgs() { ChangeType = DateTimeChangeType.MinuteChanged, TimeFlag = value };
                        // The shift check runs only in the minute-only branch, so a shift change
                        // that falls on an hour or day change is picked up at the next minute-only
                        // change.
                        if (_currentClasses != CurrentClasses)
                        {
                            _currentClasses = CurrentClasses;
                            // Each event is raised on its own task, so the order of ClassChanged
                            // and MinuteChanged handlers is not fixed, and handlers run on pool
                            // threads.
                            Task.Factory.StartNew(() =>
                            {
                                DateTimeChanged?.Invoke(this, new DateTimeChangedArgs() { ChangeType = DateTimeChangeType.ClassChanged, TimeFlag = value });
                            });
                        }
                    }
                    else if (old.Second != value.Second)
                    {
                        eventArgs = new DateTimeChangedArgs() { ChangeType = DateTimeChangeType.SecondChanged, TimeFlag = value };
                    }

                    if (eventArgs != null)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            DateTimeChanged?.Invoke(this, eventArgs);
                        });
                    }

                }
            }
        }

        /// <summary>
        /// Moves ServerDate back by the factory-day start before taking the date. At 02:00 on D,
        /// 02:00 − 07:30 falls on D-1, so FactoryDate is D-1; at 08:00 it is D.
        /// </summary>
        public DateTime FactoryDate
        {
            get
            {
                return (ServerDate - FactoryDayStartTimeSpan).Date;
            }
        }
        /// <summary>
        /// One day after FactoryDayStartTime, which is where the next factory day begins.
        /// </summary>
        public DateTime FactoryDayEndTime
        {
            get
            {
                return FactoryDate.AddDays(1) + FactoryDayStartTimeSpan;
            }
        }

        public DateTime FactoryDayStartTime
        {
            get
            {
                return FactoryDate + FactoryDayStartTimeSpan;
            }
        }

        public string FactoryDateStr
        {
            get
            {
                return DateTimeHelper.FormatToDateTime(FactoryDate);
            }
        }

        /// <summary>
        /// Uses the calendar month of ServerDate, not of FactoryDate, so early-morning hours on the
        /// first of a month count toward the new month.
        /// </summary>
        public DateTime GetMonthStart()
        {
            return DateTimeHelper.ToMonthStart(ServerDate);
        }

        public DateTime GetMonthEnd()
        {
            return DateTimeHelper.ToMonthEnd(ServerDate);
        }
        public string FactoryName { get; set; }
        public event EventHandler<DateTimeChangedArgs> DateTimeChanged;
    }

    public class DateTimeChangedArgs : EventArgs
    {
        public DateTimeChangeType ChangeType { get; set; }
        public DateTime TimeFlag { get; set; }
    }

    public class TimeSection
    {
        public DateTime TimeFlag { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public TimeSpan TimeSpan
        {
            // Negative when EndTime comes before StartTime.
            get { return EndTime - StartTime; }
        }
    }

    public class WorkShift
    {
        public TimeSpan StartTime { get; set; }
        public TimeSpan EndTime { get; set; }
        public string ClassesName { get; set; }
        public int ClassesType { get; set; }
        /// <summary>
        /// Shift length in minutes. An overnight shift counts the wrap past midnight: 19:30–07:30
        /// gives 1440 − 720 = 720.
        /// </summary>
        public int ClassesTimeLong
        {
            get {
                if (Interday==1)
                {
                   return 1440-(int)(StartTime-EndTime).TotalMinutes;
                }
                else
                {
                    return (int)(EndTime-StartTime).TotalMinutes;
                }
            }
        }

        /// <summary>
        /// 1 when the shift crosses midnight (start later than end), otherwise 0. Equal start and
        /// end count as same-day and give a length of 0.
        /// </summary>
        public int Interday
        {
            get
            {
                return StartTime > EndTime ? 1 : 0;
            }
        }

        public WorkShift(TimeSpan startTime, TimeSpan endTime, string classesName)
        {
            StartTime = startTime;
            EndTime = endTime;
            ClassesName = classesName;
        }
    }
}
