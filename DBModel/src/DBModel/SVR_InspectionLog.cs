using SCADA.CommonLib;

namespace DBModel
{
    public partial class SVR_InspectionLog : ObservableObject
    {
    }
}
