using SCADA.CommonLib;

namespace DBModel
{
    public partial class App_Demo_ProcessData : ObservableObject
    {
    }
}
