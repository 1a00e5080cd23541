using SCADA.CommonLib;

namespace DBModel
{
    public partial class App_MES_PartLink : ObservableObject
    {
    }
}
