using SCADA.CommonLib;
using SCADA.CommonLib.Runtime;
using SCADA_DAQ.Plugin.Core;

namespace SCADA_DAQ.Plugin.MellariaManagement
{
    /// <summary>
    /// Static access points resolved once from the app the program registered.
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
        /// Runs on first use and requires the program to have set JalvevikCoreManage.AppRuntime.
        /// </summary>
        static Env()
        {
            AppRunTime = JalvevikCoreManage.AppRuntime.RuntimeInfo;
            DAL = AppRunTime.GlobalDB;
        }
    }
}
