using SCADA.CommonLib;

namespace DBModel
{
    public partial class App_FaultLog : ObservableObject
    {
    }
}
