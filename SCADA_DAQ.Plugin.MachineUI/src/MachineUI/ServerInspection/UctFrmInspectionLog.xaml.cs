/*
 * Query screen for server inspection log records. The constructor points the shared query form at
 * the global database and its SVR_InspectionLog table keyed by ID, and turns off adding new rows.
 */
using SCADA.CommonCtrl.WpfControl;
using SCADA.CommonLib.CommonModel;
using SCADA.CommonLib.Data.DIL;
using SCADA_DAQ.Plugin.Machine.ServerInspection;
using System.Threading.Tasks;

namespace SCADA_DAQ.Plugin.MachineUI.ServerInspection
{
    [UctMenu("服务器巡检记录", Icon = "Material.Security")]
    public class UctFrmInspectionLog : CommonQueryFrm<SVRInspectionLogQuery, SVRInspectionLog>
    {
        public UctFrmInspectionLog()
        {
            this.DAL = Env.AppRunTime.GlobalDB as BaseDB;
            QueryModel.SourceTable = Env.AppRunTime.GlobalDB.CreateTable("ID", "SVR_InspectionLog");
            this.CanAddNewItem = false;
        }
        /// <summary>
        /// Overridden without extra work, so the base class query runs unchanged.
        /// </summary>
        protected override Task Query()
        {
            return base.Query();
        }

    }
}
