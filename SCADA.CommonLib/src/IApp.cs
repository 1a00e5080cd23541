/*
 * Application-wide services: theme, system and monitor configuration, runtime info, the service
 * host, restarts, license reload and user notifications. ShowToast takes an explicit showTime,
 * defaulting to 2000, while the short and long variants take none. All toasts default to the
 * Default style, and tray messages default to Info.
 */
using SCADA.CommonLib.Runtime;
using SCADA.CommonLib.Service;

namespace SCADA.CommonLib
{
    public interface IApp
    {
        ThemeConfig ThemeConfig { get; }

        SystemConfig SystemConfig { get; }

        MonitorConfig MonitorConfig { get; }
        RuntimeInfo RuntimeInfo { get; set; }

        void Restart(bool runAsAdmin);

        void Restart();

        void ReLoadLicense();
        IServiceHost ServiceHost { get; set; }
        void ShowToast(object message, ControlStyle toastType = ControlStyle.Default, int showTime = 2000);
        void ShowShortToast(object message, ControlStyle toastType = ControlStyle.Default);
        void ShowLongToast(object message, ControlStyle toastType = ControlStyle.Default);
        void ShowTrayMessage(string title, string message, ControlStyle messageType = ControlStyle.Info);
    }
}
