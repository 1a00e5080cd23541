using System;

namespace SCADA.CommonCtrl.WpfControl
{
    /// <summary>
    /// 子窗体内容: ShowChildWindow 的宿主窗口在内容触发 Closed 时关闭, 并填入 OnClose/OkClose 供内容主动关闭窗口;
    /// 确定/取消按钮先调用内容的 OkClick/CancleClick
    /// </summary>
    public interface IChildWindowContent
    {
        event EventHandler Closed;

        Action OnClose { get; set; }

        Action OkClose { get; set; }

        Action OkClick { get; set; }

        Action CancleClick { get; set; }

        bool Close();
    }
}
