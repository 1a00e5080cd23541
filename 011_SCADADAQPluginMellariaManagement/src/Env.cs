using SCADA.CommonLib;

namespace SCADA_DAQ.Plugin.MellariaManagement
{
    /// <summary>
    /// Static access points resolved once from the running WPF application.
    /// </summary>
    static class Env
    {
        public static Schedual Schedual => Schedual.Instance;

        public static RuntimeInfo AppRunTime
        {
            get;
            set;
        }

        /// <summary>
        /// 数据库访问对象
        /// </summary>
        public static SCADA.CommonLib.Data.DIL.IDB DAL { get; }

        /// <summary>
        /// Runs on first use and requires Application.Current to implement IApp.
        /// </summary>
        static Env()
        {
            AppRunTime = (System.Windows.Application.Current as IApp).RuntimeInfo;
            DAL = AppRunTime.GlobalDB;
        }
    }
}
