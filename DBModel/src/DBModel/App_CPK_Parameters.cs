using SCADA.CommonLib;

namespace DBModel
{
    public partial class App_CPK_Parameters : ObservableObject
    {
    }
}
