using SCADA.CommonLib;
using SCADA.CommonLib.CommonModel;
using SCADA.CommonLib.Data.DIL.Sqlite;

namespace SCADA_DAQ.Plugin.CoreUI.Log
{
	/// <summary>
	/// Query over the log4net table Log of a log database (Data/logdb.db or a file the user opens);
	/// each property maps to a column through its Query attribute.
	/// </summary>
	public class LogQueryModel : BaseQuery
	{
		private DateRange _CreateDate;
		private string _Level;
		private string _Message;

		public LogQueryModel(SQLiteDB logDb) : base(logDb, "Log")
		{
		}

		/// <summary>
		/// 日志时间
		/// </summary>
		[AutoViewProperty("时间", Icon = "Material.CalendarMultiselect")]
		[Query("TimeStamp", QueryOperator.Default)]
		public DateRange CreateDate { get => _CreateDate; set { if (value != _CreateDate) { _CreateDate = value; OnPropertyChanged(nameof(CreateDate)); } } }

		/// <summary>
		/// 日志级别(INFO、WARN、ERROR…)
		/// </summary>
		[AutoViewProperty("级别", Icon = "Material.AlertCircleOutline")]
		[Query("Level", QueryOperator.Equal)]
		public string Level { get => _Level; set { if (value != _Level) { _Level = value; OnPropertyChanged(nameof(Level)); } } }

		/// <summary>
		/// 日志内容
		/// </summary>
		[AutoViewProperty("内容", Icon = "Material.TextSearch")]
		[Query("Message", QueryOperator.Like)]
		public string Message { get => _Message; set { if (value != _Message) { _Message = value; OnPropertyChanged(nameof(Message)); } } }
	}
}
