using SCADA.CommonLib;

namespace DBModel
{
    public partial class App_Common_ProductLog : ObservableObject
    {
    }
}
