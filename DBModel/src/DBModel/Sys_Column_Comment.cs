using SCADA.CommonLib;

namespace DBModel
{
    public partial class Sys_Column_Comment : ObservableObject
    {
    }
}
