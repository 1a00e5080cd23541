/*
 * Lists organisation rows from Env.Base_Org in a grid and lets the user add one. The add action
 * fills an OrgMangeViewModel with the next free code and shows it in an AutoView dialog. On
 * confirm it inserts the row and reloads the grid through Query, which re-reads the whole table.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using SCADA.CommonCtrl.WpfControl;
using SCADA.CommonCtrl.WpfHelper;
using SCADA.CommonLib;
using System.ComponentModel.DataAnnotations;

namespace SCADA_DAQ.Plugin.CoreUI.Config
{
    /// <summary>
    /// Edit model for the add dialog. The AutoViewProperty labels drive the form, the Column names
    /// match the grid's INVOrgID_Int and INVOrgName_Str headers, and Range limits the code to
    /// 1..10000.
    /// </summary>
    class OrgMangeViewModel : ObservableObject
    {
        int _OrgId;

        [AutoViewProperty("组织代号", LanguageSourceKey = "SysCfg_OrgCode")]
        [Column("INVOrgID_Int")]
        [Range(1, 10000)]
        public int OrgId
        {
            get
            {
                return _OrgId;
            }
            set
            {
                if ( value != _OrgId)
                {
                    _OrgId = value;
                    OnPropertyChanged("OrgId");
                }
            }
        }

        string _INVOrgName;

        [AutoViewProperty("组织名称", LanguageSourceKey = "SysCfg_OrgName")]
        [Column("INVOrgName_Str")]
        public string INVOrgName
        {
            get
            {
                return _INVOrgName;
            }
            set
            {
                if (value != _INVOrgName)
                {
                    _INVOrgName = value;
                    OnPropertyChanged("INVOrgName");
                }
            }
        }
    }


    [UctMenuAttribute("组织管理", Icon = "组织")]
    public partial class UctFrmOrgManage : BaseUctFrm
    {
        public UctFrmOrgManage()
        {
            InitializeComponent();

            dg_orgInfo.SourceTable = Env.Base_Org;

            OnAdd = o =>
            {
                var org = new OrgMangeViewModel();
                // Proposes the highest existing code plus one. With codes 3 and 7 stored, the top
                // row ordered descending gives 7, so the new code is 8. An empty table gives a
                // null result and the code 1.
                var topOneRes = Env.Base_Org.GetTopOne("1=1", "INVORGID_INT", "INVORGID_INT desc");
                org.OrgId = topOneRes?.ReturnValue == null ? 1 : Convert.ToInt32(topOneRes.ReturnValue) + 1;

                ShowChildWindow(new AutoView(org), LanguageHelper.Instance.GetStringByKey("SysCfg_AddOrg"), () =>
                {
                    // Only OrgId and INVOrgName are written. The insert runs on confirm, after the
                    // user may have changed the proposed code.
                    Env.Base_Org.Insert(org, t => new { t.OrgId, t.INVOrgName }, "ID");
                    // Query sets the grid's DataSource, so it is run through the control's
                    // Dispatcher.
                    Dispatcher.Invoke(Query);
                    return true;
                });
            };

            dg_orgInfo.DataTableColumnLables.Add("ID", new SmartGridHeaderMapping("ID"));

            dg_orgInfo.DataTableColumnLables.Add("INVOrgID_Int", new SmartGridHeaderMapping("组织代号", false));
            dg_orgInfo.DataTableColumnLables.Add("INVOrgName_Str", new SmartGridHeaderMapping("组织名称", false));
            dg_orgInfo.DataTableColumnLables.Add("StartTime_Dt", new SmartGridHeaderMapping("开始日期", false));
            dg_orgInfo.DataTableColumnLables.Add("ExpirationDate_Dt", new SmartGridHeaderMapping("过期日期", false));
        }

        protected override Task Query()
        {
            dg_orgInfo.DataSource = Env.Base_Org.GetData();
            return Task.CompletedTask;
        }
    }
}
