using SCADA.CommonLib;

namespace DBModel
{
    public partial class sqlite_stat1 : ObservableObject
    {
    }
}
