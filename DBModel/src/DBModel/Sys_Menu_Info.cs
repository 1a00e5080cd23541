using SCADA.CommonLib;

namespace DBModel
{
    public partial class Sys_Menu_Info : ObservableObject
    {
    }
}
