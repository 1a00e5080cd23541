using SCADA.CommonLib;

namespace DBModel
{
    public partial class SampleDeviceTable : ObservableObject
    {
    }
}
