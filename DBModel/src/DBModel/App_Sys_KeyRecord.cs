using SCADA.CommonLib;

namespace DBModel
{
    public partial class App_Sys_KeyRecord : ObservableObject
    {
    }
}
