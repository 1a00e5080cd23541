using SCADA.CommonLib;

namespace DBModel
{
    public partial class SVR_Inspection : ObservableObject
    {
    }
}
