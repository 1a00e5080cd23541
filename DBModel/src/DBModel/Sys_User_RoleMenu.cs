using SCADA.CommonLib;

namespace DBModel
{
    public partial class Sys_User_RoleMenu : ObservableObject
    {
    }
}
