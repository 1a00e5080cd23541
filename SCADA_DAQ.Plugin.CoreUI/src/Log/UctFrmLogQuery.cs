/*
 * Browses a SQLite log database. Opening a file builds a query model that takes the newest 50000
 * Log rows. A background pass then brings the Log_Statistics table's hourly and daily counts up to
 * date before the first query runs. LoadQueryPara runs in the constructor and again for each file
 * picked with the toolbar button, replacing LogDb and both table handles. js counts off the UI
 * thread, then fills the total text and the per-day chart, whose bars map back to dates through
 * startTimeList.
 */
using LiveCharts;
using LiveCharts.Wpf;
using Microsoft.Win32;
using SCADA.CommonCtrl.WpfControl;
using SCADA.CommonLib;
using SCADA.CommonLib.CommonModel;
using SCADA.CommonLib.Data.DIL;
using SCADA.CommonLib.Data.DIL.Sqlite;
using SCADA.CommonLib.Helper;
using SCADA.CommonLib.LoggerHelper;
using SCADA_DAQ.Plugin.CoreUI.SystemApp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace SCADA_DAQ.Plugin.CoreUI.Log
{
	[UctMenu("日志记录", Icon = "RecordMailLine")]
	public partial class UctFrmLogQuery : BaseUctFrm
	{
		#region Properties
		private SQLiteDB LogDb { get; set; }
		bool IsInited { get; set; }
		/// <summary>
		/// Start days of the Day rows shown in the chart, in the same order as the chart values and
		/// the AxisY labels.
		/// </summary>
		List<DateTime> startTimeList;
		private BaseTable logStatisticsTable { get; set; }
		private BaseTable logTable { get; set; }
		#endregion
		#region Constructor

		public UctFrmLogQuery()
		{
			InitializeComponent();
			LoadQueryPara("Data//logdb.db");
			ToolBarOpenFile button = new ToolBarOpenFile();
			button.Click += FileOpen_Click;
			ToolBar.Items.Add(button);

			logCount.Values = new ChartValues<int>();
		}

		private void FileOpen_Click(object sender, ToolBarOpenFile.OpenFileButtonBouseEventArgs e)
		{
			LoadQueryPara(e.OpenFileName);
		}

		/// <summary>
		/// The query window starts at the later of the current shift start and the program's start
		/// time, so by default only entries since launch are listed.
		/// </summary>
		private async void LoadQueryPara(string fileName)
		{
			var dateRange = new DateRange(Env.Schedual);
			if (Application.Current is IApp app)
			{
				dateRange.StartDate = (Env.Schedual.CurrentClassesStartDate> app.RuntimeInfo.StartTime? Env.Schedual.CurrentClassesStartDate : app.RuntimeInfo.StartTime);
			}
			LogDb = new SQLiteDB(Path.GetDirectoryName(fileName), Path.GetFileName(fileName), "", "");
			var queryModel = new LogQueryModel(LogDb)
			{
				CreateDate = dateRange,
				OrderBy = " order by TimeStamp Desc",
				TopN = 50000
			};
			logStatisticsTable = LogDb.CreateTable("Log_Statistics");
			logTable = LogDb.CreateTable("Log");
			Txt_LogFile.Text = fileName;
			FrmQuery.QueryModel = queryModel;

			AnimationConfig.Show();
			await Task.Run(js);
			// IsInited is set only after the statistics pass, so a Query fired before that does
			// nothing.
			IsInited = true;
			await Query();
		}

		protected async override Task Query()
		{
			if (IsInited)
			{
				// Waits up to 100 ms for buffered log4net output so entries just logged are in the
				// database before the query runs.
				log4net.LogManager.Flush(100);
				FrmQuery.OnQueryTriggered();
			}
		}
		private void Chart_DataClick(object sender, ChartPoint chartPoint)
		{
			// Y serves as the bar index because AxisY carries the day labels built from the same
			// rows as startTimeList; the child window gets that day's Hour rows from midnight to
			// the next midnight.
			var startTime = startTimeList[(int)chartPoint.Y];
			var logDayList = logStatisticsTable.GetData<LogStatistics>(t => (t.StartTime >= startTime.ToDayStart()
				&& t.StartTime < startTime.AddDays(1).ToDayStart() && t.GroupName == "Hour"));
			var uct = new UctLogDayDetail(startTime, startTime.AddDays(1), logDayList)
			{   //分辨率
				Width = 768,
				Height = 480
			};
			ShowChildWindow(uct, isModel: true, dialogResult: false, title: "日志分布", closedCallback: () =>
			{
			});
		}
		#endregion
		#region 执行耗时操作
		private void js()
		{
			try
			{
				var lastLog = logStatisticsTable.GetTopN<LogStatistics>(1, 0, "GroupName_Str='Hour'", "StartTime_Dt desc").FirstOrDefault();
				var lastStatictime = lastLog?.StartTime;
				bool isReCalAtLast = true;
				// With no Hour row, or a last one older than seven days, counting restarts at the
				// hour seven days back; otherwise it resumes at the last stored hour, which is
				// recounted since it may have been partial. Example: last Hour row 14:00, now
				// 16:20, sections run 14:00 to 17:00 and the 14:00 row is updated.
				if (lastStatictime == null || lastStatictime < DateTime.Now.AddDays(-7))
				{
					isReCalAtLast = false;
					lastStatictime = DateTime.Parse(DateTime.Now.AddDays(-7).ToString("yyyy-MM-dd HH:00:00"));
				}
				else
				{
					lastStatictime = DateTime.Parse(lastStatictime.Value.ToString("yyyy-MM-dd HH:00:00"));
				}

				//统计最近7天的日志数据
				var timeSections = DateTimeHelper.GetTimeIntervals(lastStatictime.Value, DateTime.Parse(DateTime.Now.AddHours(1).ToString("yyyy-MM-dd HH:00:00")), DateInterval.Hour);
				var torrowDay = DateTime.Now.AddDays(1).ToDayStart();
				// A section starting at tomorrow midnight makes the midnight rule below recount
				// today's Day row on every run, while its one-day span keeps it out of the Hour
				// rows.
				if (!timeSections.Exists(t => t.StartTime == torrowDay))
				{
					timeSections.Add(new TimeSection()
					{
						TimeFlag = torrowDay,
						StartTime = torrowDay,
						EndTime = torrowDay.AddDays(1),
					});
				}
				List<LogStatistics> insertList = new List<LogStatistics>();
				for (int i = 0; i < timeSections.Count; i++)
				{
					var section = timeSections[i];
					var count = logTable.Count<LogMode>(t => t.TimeStamp >= section.StartTime && t.TimeStamp < section.EndTime);
					if(i == 0 && isReCalAtLast)
					{
						if (section.TimeSpan.TotalDays < 1)
						{
							logStatisticsTable.Update($"TimeFlag_Str='{section.TimeFlag:yyyy-MM-dd HH:mm:ss}' AND GroupName_Str='Hour'",new UpdateItem("Value_Dec",count));
							continue;
						}	
					}
					if (section.TimeSpan.TotalDays < 1)//不存储以天为单位的统计
					{
						insertList.Add(new LogStatistics()
						{
							TimeFlag = $"{section.TimeFlag:yyyy-MM-dd HH:mm:ss}",
							StartTime = section.StartTime,
							EndTime = section.EndTime,
							GroupName = "Hour",
							Value = count
						});
					}

					// A section starting at midnight closes the previous day, whose total is
					// counted from the Log table and then updated or inserted as a Day row.
					if (section.StartTime.Hour == 0)//按天统计
					{
						var dayStartTime = section.StartTime.AddDays(-1);
						bool isExit=	logStatisticsTable.Exist($"TimeFlag_Str='{dayStartTime:yyyy-MM-dd HH:mm:ss}' AND GroupName_Str='Day'");
						var dayCount = logTable.Count<LogMode>(t => t.TimeStamp >= dayStartTime && t.TimeStamp < section.StartTime);
						if (isExit)
						{
							logStatisticsTable.Update($"TimeFlag_Str='{dayStartTime:yyyy-MM-dd HH:mm:ss}' AND GroupName_Str='Day'", 
								new UpdateItem("Value_Dec", dayCount));
						}
						else
						{
							insertList.Add(new LogStatistics()
							{
								TimeFlag =dayStartTime.ToString("yyyy-MM-dd HH:mm:ss"),
								StartTime = dayStartTime,
								EndTime = section.StartTime,
								GroupName = "Day",
								Value = dayCount
							});
						}
					}
				}
				if (insertList.Count>0)
				{
					LogDb.Insert(insertList);
				}

				var firstLog= logTable.GetTopN<LogMode>(1, 1, "1=1", " TimeStamp ASC ").FirstOrDefault();
				// The controls are set through the dispatcher because js runs on a pool thread.
				Dispatcher.Invoke(() =>
				{
					if (firstLog!=null)
					{
						var sum = logStatisticsTable.Sum<LogStatistics>("Value_Dec", t => t.StartTime >= firstLog.TimeStamp && t.GroupName == "Hour");
						Txt_AllLog.Text = $"当前日志{sum}条";
					}
					else
					{
						Txt_AllLog.Text = $"当前日志{0}条";
					}
					var rResult = logStatisticsTable.GetData<LogStatistics>(t => t.GroupName == "Day" && t.StartTime > DateTime.Now.AddDays(-7));

					startTimeList = rResult.Select(t => t.StartTime).ToList();
					logCount.Values.Clear();
					logCount.Values.AddRange(rResult.Select(t => (object)(int)t.Value));

					AxisY.Labels = rResult.Select(t => t.StartTime.ToString("MM-dd")).ToList();
				});
			}
			catch (Exception ex)
			{
				Log.Error(ex);
			}
		}
		#endregion
	}
}
