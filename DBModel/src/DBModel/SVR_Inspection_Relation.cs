using SCADA.CommonLib;

namespace DBModel
{
    public partial class SVR_Inspection_Relation : ObservableObject
    {
    }
}
