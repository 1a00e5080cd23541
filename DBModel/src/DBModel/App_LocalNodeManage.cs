using SCADA.CommonLib;

namespace DBModel
{
    public partial class App_LocalNodeManage : ObservableObject
    {
    }
}
