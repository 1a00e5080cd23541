using SCADA.CommonLib;

namespace DBModel
{
    public partial class App_Classes : ObservableObject
    {
    }
}
