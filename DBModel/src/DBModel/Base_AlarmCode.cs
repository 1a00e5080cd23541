using SCADA.CommonLib;

namespace DBModel
{
    public partial class Base_AlarmCode : ObservableObject
    {
    }
}
