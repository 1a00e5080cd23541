using SCADA.CommonLib;

namespace SCADA_DAQ.Plugin.CoreUI.SystemApp.DutyManage
{
	/// <summary>
	/// Duty board settings, saved under "OnDuty.OndytyCofig" and shared by both duty screens.
	/// </summary>
	public class OnDutyConfig : ObservableObject
	{
		private bool _AutoFilterClass;
		/// <summary>
		/// 只显示当前班次的值班人员
		/// </summary>
		[AutoViewProperty("按当前班次过滤")]
		public bool AutoFilterClass
		{
			get { return _AutoFilterClass; }
			set { if (value != _AutoFilterClass) { _AutoFilterClass = value; OnPropertyChanged("AutoFilterClass"); } }
		}
	}
}
