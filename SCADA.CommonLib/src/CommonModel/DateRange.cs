/*
 * Holds a start and end time used as a query filter. The bounds are either entered directly or
 * derived from a named period (TimeInterval) relative to times supplied by a Schedual. Setting
 * TimeInterval recomputes both bounds through UpdateInterval, but only when the object was built
 * with a Schedual; setting either bound directly switches the interval to UserDefine. Computed
 * ends are moved back one second so the range works with an inclusive BETWEEN, as in BaseQuery.
 */
using System;
using SCADA.CommonLib.Helper;

namespace SCADA.CommonLib.CommonModel
{
    /// <summary>
    /// 自定义查询时间
    /// </summary>
    public class DateRange : ObservableObject
    {
        /// <summary>
        /// 开始时间 
        /// </summary>
        public DateTime? StartDate { get { return _StartDate; } set { if (value != _StartDate) { if (_TimeInterval == DateRangeInterval.All)_StartDate = null; else { _StartDate = value; TimeInterval = DateRangeInterval.UserDefine; } OnPropertyChanged("StartDate"); } } }
        /// <summary>
        /// 结束时间
        /// </summary>
        public DateTime? EndDate { get { return _EndDate; } set { if (value != _EndDate) { if (_TimeInterval == DateRangeInterval.All) _EndDate = null; else { _EndDate = value; TimeInterval = DateRangeInterval.UserDefine; } OnPropertyChanged("EndDate"); } } }
        /// <summary>
        /// 时间段
        /// </summary>
        public DateRangeInterval TimeInterval { get { return _TimeInterval; } set { if (value != _TimeInterval) { _TimeInterval = value; UpdateInterval(); OnPropertyChanged("TimeInterval"); } } }
        /// <summary>
        /// Until an interval is computed, the start is DateTime.MinValue and the end is null, and
        /// the parameterless constructor keeps these values. Setting StartDate or EndDate while the
        /// interval is All stores null instead of the given value.
        /// </summary>
        private DateTime? _StartDate = DateTime.MinValue;
        private DateTime? _EndDate;
        /// <summary>
        /// Starts as CurrentClass, so the Schedual constructor fills in the current class's start
        /// and end right away.
        /// </summary>
        private DateRangeInterval _TimeInterval = DateRangeInterval.CurrentClass;
        /// <summary>
        /// Set only by the Schedual constructor. While it is null, changing TimeInterval leaves the
        /// dates untouched.
        /// </summary>
        private Schedual _Schedual;

        private void UpdateInterval()
        {
            if (_Schedual != null)
            {
                // UserDefine keeps the bounds as entered. A direct StartDate or EndDate assignment
                // switches to this value, so that assignment triggers no recompute.
                if (_TimeInterval != DateRangeInterval.UserDefine)
                {
                    switch (_TimeInterval)
                    {
                        case DateRangeInterval.All:
                            _StartDate = null;
                            _EndDate = null;
                            break;
                        case DateRangeInterval.CurrentClass:
                            _StartDate = _Schedual.CurrentClassesStartDate;
                            _EndDate = _Schedual.CurrentClassesEndDate;
                            break;
                        case DateRangeInterval.ThisDay:
                            // Calendar day of FactoryDate, from midnight to the next midnight.
                            // After the final one-second step this gives 00:00:00 to 23:59:59.
                            _StartDate = DateTime.Parse(DateTimeHelper.Format(_Schedual.FactoryDate, "yyyy-MM-dd 00:00:00"));
                            _EndDate = _StartDate.Value.AddDays(1);
                            break;
                        case DateRangeInterval.Yesterday:
                            // Yesterday ends at today's midnight and starts one day earlier.
                            _EndDate = DateTime.Parse(DateTimeHelper.Format(_Schedual.FactoryDate, "yyyy-MM-dd 00:00:00"));
                            _StartDate = _EndDate.Value.AddDays(-1);
                            break;
                        case DateRangeInterval.CurrentDay:
                            // Rolling periods end one day after FactoryDayStartTime and reach back
                            // the stated length, so ThreeDay spans three factory days ending with
                            // the current one.
                            _EndDate = _Schedual.FactoryDayStartTime.AddDays(1);
                            _StartDate = _EndDate.Value.AddDays(-1);
                            break;
                        case DateRangeInterval.ThreeDay:
                            _EndDate = _Schedual.FactoryDayStartTime.AddDays(1);
                            _StartDate = _EndDate.Value.AddDays(-3);
                            break;
                        case DateRangeInterval.ThisWeek:
                            // Weeks start on Sunday. DayOfWeek counts Sunday as 0, so on a
                            // Wednesday the start steps back three days from ServerDate's
                            // midnight. ThisWeek and LastWeek use ServerDate, while the day, month
                            // and year cases use FactoryDate.
                            _StartDate = DateTime.Parse(DateTimeHelper.Format(_Schedual.ServerDate, "yyyy-MM-dd 00:00:00")).AddDays(-(int)_Schedual.ServerDate.DayOfWeek);
                            _EndDate = _StartDate.Value.AddDays(7);
                            break;
                        case DateRangeInterval.LastWeek:
                            _EndDate = DateTime.Parse(DateTimeHelper.Format(_Schedual.ServerDate, "yyyy-MM-dd 00:00:00")).AddDays(-(int)_Schedual.ServerDate.DayOfWeek);
                            _StartDate = _EndDate.Value.AddDays(-7);
                            break;
                        case DateRangeInterval.OneWeek:
                            _EndDate = _Schedual.FactoryDayStartTime.AddDays(1);
                            _StartDate = _EndDate.Value.AddDays(-7);
                            break;
                        case DateRangeInterval.ThisMonth:
                            // The pattern fixes the day to 01, and the year cases also fix the
                            // month to 01, so the parsed value is the first of the period at
                            // midnight.
                            _StartDate = DateTime.Parse(DateTimeHelper.Format(_Schedual.FactoryDate, "yyyy-MM-01 00:00:00"));
                            _EndDate = _StartDate.Value.AddMonths(1);
                            break;
                        case DateRangeInterval.LastMonth:
                            _EndDate = DateTime.Parse(DateTimeHelper.Format(_Schedual.FactoryDate, "yyyy-MM-01 00:00:00"));
                            _StartDate = _EndDate.Value.AddMonths(-1);
                            break;
                        case DateRangeInterval.OneMonth:
                            _EndDate = _Schedual.FactoryDayStartTime.AddDays(1);
                            _StartDate = _EndDate.Value.AddMonths(-1);
                            break;
                        case DateRangeInterval.ThreeMonth:
                            _EndDate = _Schedual.FactoryDayStartTime.AddDays(1);
                            _StartDate = _EndDate.Value.AddMonths(-3);
                            break;
                        case DateRangeInterval.HalfYear:
                            _EndDate = _Schedual.FactoryDayStartTime.AddDays(1);
                            _StartDate = _EndDate.Value.AddMonths(-6);
                            break;
                        case DateRangeInterval.ThisYear:
                            _StartDate = DateTime.Parse(DateTimeHelper.Format(_Schedual.FactoryDate, "yyyy-01-01 00:00:00"));
                            _EndDate = _StartDate.Value.AddYears(1);
                            break;
                        case DateRangeInterval.LastYear:
                            _EndDate = DateTime.Parse(DateTimeHelper.Format(_Schedual.FactoryDate, "yyyy-01-01 00:00:00"));
                            _StartDate = _EndDate.Value.AddYears(-1);
                            break;
                        case DateRangeInterval.OneYear:
                            _EndDate = _Schedual.FactoryDayStartTime.AddDays(1);
                            _StartDate = _EndDate.Value.AddYears(-1);

                            break;
                        case DateRangeInterval.LastHour:
                            // LastHour ends one second after ServerDate, so after the shared
                            // one-second step the end is exactly ServerDate.
                            _EndDate = _Schedual.ServerDate.AddSeconds(1);
                            _StartDate = _Schedual.ServerDate.AddHours(-1);
                            break;
                        case DateRangeInterval.Tomorrow:
                            _StartDate = DateTime.Parse(DateTimeHelper.Format(_Schedual.FactoryDate, "yyyy-MM-dd 00:00:00")).AddDays(1);
                            _EndDate = _StartDate.Value.AddDays(1);
                            break;
                        default:
                            break;
                    }

                    // Every computed end is pulled back one second, turning the half-open period
                    // into an inclusive one; ThisMonth, for example, ends at 23:59:59 on the
                    // month's last day. For All the end stays null.
                    _EndDate = _EndDate?.AddSeconds(-1);
                    OnPropertyChanged("StartDate");
                    OnPropertyChanged("EndDate");
                }

            }
        }
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="schedual"></param>
        public DateRange(Schedual schedual)
        {
            this._Schedual = schedual;
            // Computes the bounds for the initial CurrentClass interval at once.
            UpdateInterval();
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public DateRange()
        {
        }
    }
}
