using LiveCharts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace SCADA_DAQ.Plugin.CoreUI.Log
{
	/// <summary>
	/// Hourly log counts of one day (the "Hour" rows of Log_Statistics), opened from a bar of the
	/// log query's seven-day chart.
	/// </summary>
	public partial class UctLogDayDetail : UserControl
	{
		public UctLogDayDetail(DateTime startTime, DateTime endTime, List<LogStatistics> hourList)
		{
			InitializeComponent();
			var hours = hourList.Where(t => t.StartTime >= startTime && t.StartTime < endTime).OrderBy(t => t.StartTime).ToList();
			Txt_Range.Text = $"{startTime:yyyy-MM-dd HH:mm} ~ {endTime:yyyy-MM-dd HH:mm}  共{hours.Sum(t => t.Value)}条";
			hourCount.Values = new ChartValues<int>(hours.Select(t => (int)t.Value));
			AxisY.Labels = hours.Select(t => t.StartTime.ToString("HH:00")).ToList();
		}
	}
}
