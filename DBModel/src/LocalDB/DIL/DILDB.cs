/*
 * Opens a SQLite database through the SQLiteDB base, using the given folder, file name and
 * optional credentials. It exposes one BaseTable handle per table name, each created with "ID" as
 * its key column. The base constructor runs before this body, so every CreateTable call works
 * against an already-initialised database object.
 */
using SCADA.CommonLib.Data.DIL;

//Sqlite
using SCADA.CommonLib;
using SCADA.CommonLib.Data.DIL.Sqlite;
using LocalDB.DBModel;

namespace LocalDB.DIL
{
    public class DILDB : SQLiteDB
    {
        public DILDB(string folderPath, string fileName, string username = null, string password = null)
            : base(folderPath, fileName, username, password)
        {
            // Each handle is built once here. The setters are private and nothing else in the
            // class assigns them, so these eleven properties keep the same BaseTable objects for
            // the instance's lifetime.
            Sys_Service = CreateTable("ID", "Sys_Service");
            sqlite_sequence = CreateTable("ID", "sqlite_sequence");
            Sys_User_Session = CreateTable("ID", "Sys_User_Session");
            SysApp_DayStatistics = CreateTable("ID", "SysApp_DayStatistics");
            SysApp_MonthStatistics = CreateTable("ID", "SysApp_MonthStatistics");
            SysApp_YearStatistics = CreateTable("ID", "SysApp_YearStatistics");
            Sys_Table_Comment = CreateTable("ID", "Sys_Table_Comment");
            sqlite_stat1 = CreateTable("ID", "sqlite_stat1");
            App_Common_ProductLog = CreateTable("ID", "App_Common_ProductLog");
            Sys_JobScheduler = CreateTable("ID", "Sys_JobScheduler");
            Sys_JobSchedulerExcuteLog = CreateTable("ID", "Sys_JobSchedulerExcuteLog");
        }

        /// <summary>
        /// Read-only from outside; obtain handles here rather than creating new ones through
        /// CreateTable.
        /// </summary>
        public BaseTable Sys_Service { get; private set; }
        public BaseTable sqlite_sequence { get; private set; }
        public BaseTable Sys_User_Session { get; private set; }
        public BaseTable SysApp_DayStatistics { get; private set; }
        public BaseTable SysApp_MonthStatistics { get; private set; }
        public BaseTable SysApp_YearStatistics { get; private set; }
        public BaseTable Sys_Table_Comment { get; private set; }
        public BaseTable sqlite_stat1 { get; private set; }
        public BaseTable App_Common_ProductLog { get; private set; }
        public BaseTable Sys_JobScheduler { get; private set; }
        public BaseTable Sys_JobSchedulerExcuteLog { get; private set; }
    }
}
