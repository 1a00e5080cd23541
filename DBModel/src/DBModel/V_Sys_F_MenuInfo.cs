using SCADA.CommonLib;

namespace DBModel
{
    public partial class V_Sys_F_MenuInfo : ObservableObject
    {
    }
}
