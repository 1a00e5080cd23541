using SCADA.CommonLib;

namespace DBModel
{
    public partial class V_User_D_UserInfo : ObservableObject
    {
    }
}
