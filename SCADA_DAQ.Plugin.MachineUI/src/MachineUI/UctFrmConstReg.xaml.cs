/*
 * Form for the constant-register table. Both the query panel's model and the result grid use
 * Env.Base_ConstReg, so a query filters the same table the grid shows.
 */
using SCADA.CommonCtrl.WpfControl;
using SCADA.CommonLib.CommonModel;
using SCADA_DAQ.Plugin.Machine.ConstReg;

namespace SCADA_DAQ.Plugin.MachineUI
{
    /// <summary>
    /// UctFrmConstReg.xaml 的交互逻辑
    /// </summary>
    [UctMenu("常量寄存器", Icon = "Material.TagMultipleOutline")]
    public partial class UctFrmConstReg : BaseUctFrm<ConstRegQueryModel>
    {
        public UctFrmConstReg()
        {
            // Must run first so that FrmQuery and DG_AlarmCode exist before they are wired.
            InitializeComponent();
            FrmQuery.QueryModel = QueryModel;
            FrmQuery.ResultGrid = DG_AlarmCode;
            DG_AlarmCode.SourceTable = Env.Base_ConstReg;
            QueryModel.SourceTable = Env.Base_ConstReg;
        }
    }
}
