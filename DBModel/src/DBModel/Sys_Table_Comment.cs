using SCADA.CommonLib;

namespace DBModel
{
    public partial class Sys_Table_Comment : ObservableObject
    {
    }
}
