/*
 * Two option lists for time filtering: DateInterval gives interval lengths, and DateRangeInterval
 * gives named ranges such as today, this week or the last hour. Both number their members
 * implicitly, so inserting a member in the middle shifts the values of all later ones.
 */
namespace SCADA.CommonLib
{
    public enum DateInterval
    {
        /// <summary>
        /// The custom choice is 0; the fixed lengths run from Minute (1) to Year (12).
        /// </summary>
        [EnumDisplay("自定义")]
        Default = 0,//自定义
        [EnumDisplay("一分钟")]
        Minute,     //一分钟
        [EnumDisplay("十分钟")]
        TenMinute,  //十分钟
        [EnumDisplay("十五分")]
        Quarter,    //十五分钟
        [EnumDisplay("半小时")]
        HalfHour,   //半小时
        [EnumDisplay("一小时")]
        Hour,       //一小时
        [EnumDisplay("两小时")]
        TowHour,    //二小时
        [EnumDisplay("一天")]
        Day,        //一天
        [EnumDisplay("一周")]
        Week,       //一周
        [EnumDisplay("一月")]
        Month,      //一个月
        [EnumDisplay("三个月")]
        ThreeMonth, //三个月
        [EnumDisplay("半年")]
        HalfYear,   //半年
        [EnumDisplay("一年")]
        Year,       //一年
    }

    /// <summary>
    /// 数据范围选择间隔
    /// </summary>
    public enum DateRangeInterval
    {
        [EnumDisplay("全部")]
        All,
        [EnumDisplay("当班")]
        CurrentClass,
        [EnumDisplay("今天")]
        ThisDay,
        [EnumDisplay("昨天")]
        Yesterday,
        [EnumDisplay("当天")]
        CurrentDay,
        [EnumDisplay("近三天")]
        ThreeDay,
        [EnumDisplay("本周")]
        ThisWeek,
        [EnumDisplay("上周")]
        LastWeek,
        [EnumDisplay("近一周")]
        OneWeek,
        [EnumDisplay("本月")]
        ThisMonth,
        [EnumDisplay("上月")]
        LastMonth,
        [EnumDisplay("近一月")]
        OneMonth,
        [EnumDisplay("近三月")]
        ThreeMonth,
        [EnumDisplay("近半年")]
        HalfYear,
        [EnumDisplay("今年")]
        ThisYear,
        [EnumDisplay("去年")]
        LastYear,
        [EnumDisplay("近一年")]
        OneYear,
        [EnumDisplay("自定义")]
        UserDefine,
        /// <summary>
        /// LastHour (18) and Tomorrow (19) come after UserDefine (17), not among the other ranges.
        /// </summary>
        [EnumDisplay("近一小时")]
        LastHour,
        [EnumDisplay("明天")]
        Tomorrow,
    }

}
