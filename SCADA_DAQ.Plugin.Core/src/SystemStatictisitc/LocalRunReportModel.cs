/*
 * Describes one row of the Sys_LocalRunReport table and the filter used to query those rows. The
 * Table and Column attributes map each property to a column whose name carries a type suffix, and
 * AutoViewProperty supplies the label shown for it. LocalRunReportModelQuery holds the filter
 * values, and each Query attribute pairs a value with a column name and a comparison operator.
 */
using SCADA.CommonLib;
using SCADA.CommonLib.CommonModel;
using System.ComponentModel.DataAnnotations;

namespace SCADA_DAQ.Plugin.Core.SystemStatictisitc
{
    /// <summary>
    /// 本地运行报告
    /// </summary>
    [Table("Sys_LocalRunReport")]
    public class LocalRunReportModel:ObservableObject
    {
        /// <summary>
        /// 会话ID
        /// </summary>
        [AutoViewProperty("会话ID")]
        [Column("SessionID_Str")]
        public string SessionID { set; get; }
        /// <summary>
        /// 应用名称
        /// </summary>
        [AutoViewProperty("应用名称")]
        [Column("AppName_Str")]
        public string AppName { set; get; }
        /// <summary>
        /// 计算机名称
        /// </summary>
        [AutoViewProperty("计算机名称")]
        [Column("HostName_Str")]
        public string HostName { set; get; }
        /// <summary>
        /// CPU使用率
        /// </summary>
        [AutoViewProperty("CPU(%)")]
        [Column("CpuUseRate_Dec")]
        public decimal CpuUseRate { set; get; }
        /// <summary>
        /// 内存使用
        /// </summary>
        [AutoViewProperty("内存(MB)")]
        [Column("MemUsed_Dec")]
        public decimal MemUsed { set; get; }
        /// <summary>
        /// 外部上报的总产量，浮动，可以统计
        /// </summary>
        [AutoViewProperty("产量")]
        [Column("OutputQty_Dec")]
        public decimal OutputQty { set; get; }
        /// <summary>
        /// 产量总计，累加式，不统计
        /// </summary>
        [AutoViewProperty("产量(Pcs)")]
        [Column("OutputPcs_Int")]
        public int OutputPcs { set; get; }
    }
    /// <summary>
    /// The filter's date range starts with a one-month TimeInterval built from Schedual.Instance,
    /// so a query run without editing it covers one month of CreateTime_Dt.
    /// </summary>
    public class LocalRunReportModelQuery : BaseQuery
    {
        /// <summary>
        /// 日期时间范围
        /// </summary>
        [AutoViewProperty("时间", Icon = "Material.CalendarMultiselect")]
        [Query("CreateTime_Dt", QueryOperator.Default)]
        public DateRange CreateTime
        {
            set
            {
                // Assigning a value equal to the current one by != raises no PropertyChanged, so
                // bound views refresh only on a real change.
                if (value != _CreateTime)
                {
                    _CreateTime = value;
                    OnPropertyChanged("CreateTime");
                }
            }
            get
            {
                return _CreateTime;
            }
        }
        DateRange _CreateTime = new DateRange(Schedual.Instance) { TimeInterval = DateRangeInterval.OneMonth };
		/// <summary>
		/// This is the backing field for SessionId, whose filter on SessionID_Str uses
		/// QueryOperator.Like rather than the default operator used for CreateTime.
		/// </summary>
		string _SessionId;
        /// <summary>
		/// 会话Id
		/// </summary>
		[AutoViewProperty("会话ID")]
        [Query("SessionID_Str", QueryOperator.Like)]
        public string SessionId
        {
            set
            {
                if (value != _SessionId)
                {
                    _SessionId = value;
                    OnPropertyChanged("SessionId");
                }
            }
            get
            {
                return _SessionId;
            }
        }
    }
}
