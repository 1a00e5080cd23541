using SCADA.CommonLib;

namespace SCADA.CommonCtrl
{
    /// <summary>
    /// 本机程序信息
    /// </summary>
    public class ComputerViewModel
    {
        public ComputerViewModel(IApp app)
        {
            // Updates and help documents are published under the product id.
            AppName = app?.RuntimeInfo?.ProductId;
        }

        public string AppName { get; }
    }
}
