using SCADA.CommonLib;

namespace DBModel
{
	/// <summary>
	/// 设备状态检修履历视图
	/// </summary>
	public partial class V_Base_DeviceStateResume:ObservableObject
	{

	}
}
