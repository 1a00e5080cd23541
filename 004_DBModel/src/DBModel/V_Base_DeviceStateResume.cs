using SCADA.CommonLib;

namespace DBModel
{
    public partial class V_Base_DeviceStateResume : ObservableObject
    {
    }
}
