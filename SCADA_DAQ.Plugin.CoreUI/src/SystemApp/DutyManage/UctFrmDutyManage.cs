/*
 * Two views share one duty configuration: the roster maintenance frame, a generic query form over
 * OnDutyModel rows, and the duty board, which lists duty entries. Each adds a setup button that
 * opens an AutoView on a configuration created under the same name, "OnDuty.OndytyCofig". The
 * board's Query loads rows through a new OnDutyQueryModel. When AutoFilterClass is set, it keeps
 * only the rows whose ClassName matches the current shift's name.
 */
using SCADA.CommonCtrl.WpfControl;
using SCADA.CommonLib;
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace SCADA_DAQ.Plugin.CoreUI.SystemApp.DutyManage
{
	[UctMenu("值班人员维护", Icon = "Material.AccountPlusOutline")]
	public class UctFrmDutyManage : CommonQueryFrm<OnDutyQueryModel,OnDutyModel>
	{
		#region Constructor
		OnDutyConfig Config;
		public UctFrmDutyManage()
		{
			DAL = Env.DAL as SCADA.CommonLib.Data.DIL.BaseDB;
			var SetupBtn = new ToolBarButton() { ButtonKind= SCADA.CommonCtrl.ButtonKind.Setup };
			Config = AutoSaveParameterItem.Create<OnDutyConfig>("OnDuty.OndytyCofig", new OnDutyConfig()).Value;
			ToolBar.Items.Add(SetupBtn);
			SetupBtn.Click += SetupBtn_Click;
		}

		private void SetupBtn_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			Setup();
		}

		public override void Setup()
		{
			var view = new AutoView(Config);
			ShowChildWindow(view, "值班看板参数", null);
		}
		#endregion
	}
	[UctMenu("值班看板", Icon = "Material.CalendarAccountOutline")]
	public partial class UctFrmOndutyBoard : BaseUctFrm
	{
		#region Constructor
		OnDutyConfig Config;
		public UctFrmOndutyBoard()
		{
			InitializeComponent();
			var SetupBtn = new ToolBarButton() { ButtonKind = SCADA.CommonCtrl.ButtonKind.Setup };
			Config = AutoSaveParameterItem.Create<OnDutyConfig>("OnDuty.OndytyCofig", new OnDutyConfig()).Value;
			ToolBar.Items.Add(SetupBtn);
			SetupBtn.Click += SetupBtn_Click;
		}

		private void SetupBtn_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			Setup();
		}

		public override void Setup()
		{
			var view = new AutoView(Config);
			ShowChildWindow(view, "值班看板参数", null);
		}
		#endregion

		protected async override Task Query()
		{
			var queryModel= new OnDutyQueryModel();
			var dutyList = await queryModel.Query<OnDutyModel>();
			if (Config.AutoFilterClass)
			{
				dutyList = dutyList.Where(t=>t.ClassName==Env.Schedual.CurrentClasses.ClassesName).ToList();
			}
			Lbs_dutys.ItemsSource = dutyList;
		}
	}

}
