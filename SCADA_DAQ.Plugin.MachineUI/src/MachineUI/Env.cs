/*
 * Gives plugin code static access to the running application. The static constructor reads the
 * runtime info from the current WPF application as IApp and copies out the user, the global
 * database and the alarm database. The three alarm tables are created on first access through the
 * alarm database and then cached.
 */
using SCADA.CommonLib;
using SCADA.CommonCtrl.WpfControl;
using SysManage.User;

namespace SCADA_DAQ.Plugin.MachineUI
{
    using SCADA.CommonCtrl.WpfControl;
    using SCADA.CommonLib;
    using SCADA.CommonLib.Data.DIL;
    using SCADA.CommonLib.Runtime;
    using System.Windows;
    internal static class Env
    {
        public static SysManage.User.User NewUser { get; }
        public static Schedual Schedual => Schedual.Instance;
        public static IDB DAL { get; }
        public static IDB AlarmDB { get; }
        public static RuntimeInfo AppRunTime { get; set; }
        private static BaseTable _base_AlarmCode;
        /// <summary>
        /// If AlarmDB is null the result is null and nothing is cached, so creation is retried on
        /// each access.
        /// </summary>
        public static BaseTable Base_AlarmCode => _base_AlarmCode ?? (_base_AlarmCode = AlarmDB?.CreateTable("ID", "Base_AlarmCode"));
        private static BaseTable _base_AlarmLog;
        public static BaseTable Base_AlarmLog => _base_AlarmLog ?? (_base_AlarmLog = AlarmDB?.CreateTable("ID", "Base_AlarmLog"));
        private static BaseTable _base_ConstReg;
        public static BaseTable Base_ConstReg => _base_ConstReg ?? (_base_ConstReg = AlarmDB?.CreateTable("ID", "Base_ConstReg"));

        static Env()
        {
            // The current Application must implement IApp; otherwise the cast yields null, and the
            // failure surfaces as a TypeInitializationException on first use of Env.
            AppRunTime = (System.Windows.Application.Current as IApp).RuntimeInfo;
            NewUser = AppRunTime.User;
            DAL = AppRunTime.GlobalDB;
            AlarmDB = AppRunTime.AlarmDB;
        }

    }
}
