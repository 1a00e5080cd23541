using System;

namespace SCADA_DAQ.Plugin.CoreUI.Log
{
	[SCADA.CommonLib.Table("Log")]
	public class LogMode
	{
		public DateTime TimeStamp { get; set; }
		public string Thread { get; set; }
		public string Level { get; set; }
		public string Logger { get; set; }
		public string Message { get; set; }
		public string Exception { get; set; }
	}
	[SCADA.CommonLib.Table("Log_Statistics")]
	public class LogStatistics
	{
		/// <summary>
		/// ID
		/// </summary>
		public long ID { get; set; }
		/// <summary>
		/// 标志
		/// </summary>
		[SCADA.CommonLib.Column("TimeFlag_Str")]
		public string TimeFlag { get; set; }
		/// <summary>
		/// 开始时间
		/// </summary>
		[SCADA.CommonLib.Column("StartTime_Dt")]
		public DateTime StartTime { get; set; }
		/// <summary>
		/// 结束时间
		/// </summary>
		[SCADA.CommonLib.Column("EndTime_Dt")]
		public DateTime EndTime { get; set; }
		/// <summary>
		/// 来源
		/// </summary>
		[SCADA.CommonLib.Column("Source_Str")]
		public string Source { get; set; }
		/// <summary>
		/// 程序名
		/// </summary>
		[SCADA.CommonLib.Column("AppName_Str")]
		public string AppName { get; set; }
		/// <summary>
		/// 分组名
		/// </summary>
		[SCADA.CommonLib.Column("GroupName_Str")]
		public string GroupName { get; set; }
		/// <summary>
		/// 值
		/// </summary>
		[SCADA.CommonLib.Column("Value_Dec")]
		public decimal Value { get; set; }
		/// <summary>
		/// 单位
		/// </summary>
		[SCADA.CommonLib.Column("Unit_Str")]
		public string Unit { get; set; }
		/// <summary>
		/// 备注
		/// </summary>
		[SCADA.CommonLib.Column("Remark_Str")]
		public string Remark { get; set; }
	}
}
