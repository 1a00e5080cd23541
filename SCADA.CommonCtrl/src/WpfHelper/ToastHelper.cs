using SCADA.CommonLib;
using System.Windows;

namespace SCADA.CommonCtrl.WpfHelper
{
    /// <summary>
    /// 消息提示: 交给程序(IApp.ShowToast)显示
    /// </summary>
    public static class ToastHelper
    {
        public static void Success(string message, int showTime = 2000)
        {
            (Application.Current as IApp)?.ShowToast(message, ControlStyle.Success, showTime);
        }

        public static void Error(string message, int showTime = 2000)
        {
            (Application.Current as IApp)?.ShowToast(message, ControlStyle.Danger, showTime);
        }
    }
}
