/*
 * Gathers database column names as string constants, one nested class per table, so queries and
 * row lookups can name a column through a checked member such as
 * T_Col_Name.Sys_Service.ServiceName_Str instead of a retyped literal. Each constant's value is
 * exactly its own identifier text, including case and suffixes like _Str, _Int, _Dt, _Dec and
 * _Bit. Because these are const fields, C# copies their values into every calling assembly at
 * compile time, so a changed value only reaches other assemblies after they are rebuilt.
 */
namespace LocalDB.DBNames
{
    /// <summary>
    /// Static, so it cannot be instantiated. The nested table classes are ordinary public classes
    /// but carry only constants, so they are used through the type name and never need an instance.
    /// </summary>
    public static class T_Col_Name
    {
        /// <summary>
        /// When adding a column, give the constant the same name and value as the column, so that
        /// the name equals the text for every entry.
        /// </summary>
        public class Sys_Service
        {
            public const string ID = @"ID";
            public const string ServiceName_Str = @"ServiceName_Str";
            public const string ServiceState_Str = @"ServiceState_Str";
            public const string ServiceType_Str = @"ServiceType_Str";
            public const string StartTime_Dt = @"StartTime_Dt";
            public const string StartSquence_Int = @"StartSquence_Int";
            public const string StartDelay_Int = @"StartDelay_Int";
            public const string ServiceDescribe_Str = @"ServiceDescribe_Str";
            public const string ServiceMessage_Str = @"ServiceMessage_Str";
            public const string ServiceConfig_Str = @"ServiceConfig_Str";
            public const string IsEnable_Bit = @"IsEnable_Bit";
            public const string CreateUser_Str = @"CreateUser_Str";
            public const string CreateDate_Dt = @"CreateDate_Dt";
            public const string IsSync_Bit = @"IsSync_Bit";
        }
        /// <summary>
        /// Mirrors SQLite's own sqlite_sequence table, where SQLite records the last AUTOINCREMENT
        /// value per table: name is the table and seq the last value handed out.
        /// </summary>
        public class sqlite_sequence
        {
            public const string name = @"name";
            public const string seq = @"seq";
        }
        /// <summary>
        /// Lists the session columns, including user, host, MAC and IP columns and the StartTime_Dt
        /// and LastOnLineTime_Dt timestamps.
        /// </summary>
        public class Sys_User_Session
        {
            public const string ID = @"ID";
            public const string OrgID_Int = @"OrgID_Int";
            public const string AppName_Str = @"AppName_Str";
            public const string VersionNumber_Str = @"VersionNumber_Str";
            public const string SessionID_Str = @"SessionID_Str";
            public const string UserID_Str = @"UserID_Str";
            public const string HostName_Str = @"HostName_Str";
            public const string MacAddr_Str = @"MacAddr_Str";
            public const string IpAddr_Str = @"IpAddr_Str";
            public const string StartTime_Dt = @"StartTime_Dt";
            public const string LastOnLineTime_Dt = @"LastOnLineTime_Dt";
            public const string ModifyTime_Dt = @"ModifyTime_Dt";
            public const string ModifyUser_Str = @"ModifyUser_Str";
            public const string CreateTime_Dt = @"CreateTime_Dt";
            public const string CreateUser_Str = @"CreateUser_Str";
            public const string Remark_Str = @"Remark_Str";
            /// <summary>
            /// Casing differs between tables. Here the sync flag is IsSync_bit and the enable flag
            /// is IsEnable with no suffix, while Sys_Service uses IsSync_Bit and IsEnable_Bit, so
            /// use the constant from the class for the table being queried.
            /// </summary>
            public const string IsEnable = @"IsEnable";
            public const string IsPhantom_Bit = @"IsPhantom_Bit";
            public const string IsSync_bit = @"IsSync_bit";
        }
        /// <summary>
        /// The day, month and year statistics classes share the same columns except for the period
        /// label and its start and end times (Day_Str, DayStartTime_Dt and DayEndTime_Dt, plus
        /// their Month and Year counterparts). Code that switches between them must swap those
        /// three names.
        /// </summary>
        public class SysApp_DayStatistics
        {
            public const string ID = @"ID";
            public const string OrgID_Int = @"OrgID_Int";
            public const string SubINV_Int = @"SubINV_Int";
            public const string Day_Str = @"Day_Str";
            public const string DayStartTime_Dt = @"DayStartTime_Dt";
            public const string Source_Str = @"Source_Str";
            public const string DayEndTime_Dt = @"DayEndTime_Dt";
            public const string AppName_Str = @"AppName_Str";
            public const string GroupName_Str = @"GroupName_Str";
            public const string Value_Dec = @"Value_Dec";
            public const string Remark_Str = @"Remark_Str";
            public const string CreateTime_Dt = @"CreateTime_Dt";
            public const string CreateUser_Str = @"CreateUser_Str";
            public const string IsSync_bit = @"IsSync_bit";
        }
        /// <summary>
        /// Same layout as SysApp_DayStatistics with the period columns named Month; the order of
        /// the constants has no effect on any query that uses them.
        /// </summary>
        public class SysApp_MonthStatistics
        {
            public const string ID = @"ID";
            public const string OrgID_Int = @"OrgID_Int";
            public const string SubINV_Int = @"SubINV_Int";
            public const string Month_Str = @"Month_Str";
            public const string MonthStartTime_Dt = @"MonthStartTime_Dt";
            public const string MonthEndTime_Dt = @"MonthEndTime_Dt";
            public const string Source_Str = @"Source_Str";
            public const string AppName_Str = @"AppName_Str";
            public const string GroupName_Str = @"GroupName_Str";
            public const string Value_Dec = @"Value_Dec";
            public const string Remark_Str = @"Remark_Str";
            public const string CreateTime_Dt = @"CreateTime_Dt";
            public const string CreateUser_Str = @"CreateUser_Str";
            public const string IsSync_bit = @"IsSync_bit";
        }
        public class SysApp_YearStatistics
        {
            public const string ID = @"ID";
            public const string OrgID_Int = @"OrgID_Int";
            public const string SubINV_Int = @"SubINV_Int";
            public const string Year_Str = @"Year_Str";
            public const string YearStartTime_Dt = @"YearStartTime_Dt";
            public const string YearEndTime_Dt = @"YearEndTime_Dt";
            public const string Source_Str = @"Source_Str";
            public const string AppName_Str = @"AppName_Str";
            public const string GroupName_Str = @"GroupName_Str";
            public const string Value_Dec = @"Value_Dec";
            public const string Remark_Str = @"Remark_Str";
            public const string CreateTime_Dt = @"CreateTime_Dt";
            public const string CreateUser_Str = @"CreateUser_Str";
            public const string IsSync_bit = @"IsSync_bit";
        }
        public class Sys_Table_Comment
        {
            public const string ID = @"ID";
            public const string Type_Str = @"Type_Str";
            public const string Group_Str = @"Group_Str";
            public const string TableName_Str = @"TableName_Str";
            public const string Comment_Str = @"Comment_Str";
            public const string CreateTime_Dt = @"CreateTime_Dt";
        }
        /// <summary>
        /// Mirrors SQLite's sqlite_stat1 table, which ANALYZE fills with index statistics: tbl is
        /// the table, idx the index and stat the statistics text.
        /// </summary>
        public class sqlite_stat1
        {
            public const string tbl = @"tbl";
            public const string idx = @"idx";
            public const string stat = @"stat";
        }
        /// <summary>
        /// Index_int and LotQty_int end in a lower-case int, unlike the _Int suffix elsewhere, and
        /// the constants carry that exact spelling.
        /// </summary>
        public class App_Common_ProductLog
        {
            public const string ID = @"ID";
            public const string OrgID_Int = @"OrgID_Int";
            public const string SubINV_Int = @"SubINV_Int";
            public const string Line_Str = @"Line_Str";
            public const string DeviceID_Str = @"DeviceID_Str";
            public const string BarCode_Str = @"BarCode_Str";
            public const string ProductModel_Str = @"ProductModel_Str";
            public const string TestResult_Int = @"TestResult_Int";
            public const string NGDesc_Str = @"NGDesc_Str";
            public const string Index_int = @"Index_int";
            public const string LotQty_int = @"LotQty_int";
            public const string CreateUser_Str = @"CreateUser_Str";
            public const string CreateTime_Dt = @"CreateTime_Dt";
            public const string ModifyTime_Dt = @"ModifyTime_Dt";
            public const string ModifyUser_Str = @"ModifyUser_Str";
            public const string Remark_Str = @"Remark_Str";
        }
        /// <summary>
        /// TriggerWhenStart_bit uses a lower-case suffix, while IsEnable_Bit, NeedRestart_Bit and
        /// IsSync_Bit use _Bit; the constants keep each as written.
        /// </summary>
        public class Sys_JobScheduler
        {
            public const string ID = @"ID";
            public const string JobName_Str = @"JobName_Str";
            public const string JobState_Str = @"JobState_Str";
            public const string JobType_Str = @"JobType_Str";
            public const string ExcutePolicy_Str = @"ExcutePolicy_Str";
            public const string JobParameter_Str = @"JobParameter_Str";
            public const string LastExcuteTime_Dt = @"LastExcuteTime_Dt";
            public const string NextExcuteTime_Dt = @"NextExcuteTime_Dt";
            public const string JobDescribe_Str = @"JobDescribe_Str";
            public const string JobMessage_Str = @"JobMessage_Str";
            public const string TriggerWhenStart_bit = @"TriggerWhenStart_bit";
            public const string IsEnable_Bit = @"IsEnable_Bit";
            public const string NeedRestart_Bit = @"NeedRestart_Bit";
            public const string CreateUser_Str = @"CreateUser_Str";
            public const string CreateDate_Dt = @"CreateDate_Dt";
            public const string IsSync_Bit = @"IsSync_Bit";
        }
        /// <summary>
        /// Column names for job run log rows. Start, finish and elapsed time are separate columns,
        /// so nothing in this class derives one from the others.
        /// </summary>
        public class Sys_JobSchedulerExcuteLog
        {
            public const string ID = @"ID";
            public const string JobId_Int = @"JobId_Int";
            public const string JobType_Str = @"JobType_Str";
            public const string ElapsedTime_Dec = @"ElapsedTime_Dec";
            public const string ExcuteStartTime_Dt = @"ExcuteStartTime_Dt";
            public const string ExcuteFinishTime_Dt = @"ExcuteFinishTime_Dt";
            public const string NextExcuteTime_Dt = @"NextExcuteTime_Dt";
            public const string ExcuteResult_Bit = @"ExcuteResult_Bit";
            public const string Message_Str = @"Message_Str";
            public const string CreateUser_Str = @"CreateUser_Str";
            public const string CreateDate_Dt = @"CreateDate_Dt";
            public const string IsSync_Bit = @"IsSync_Bit";
        }
    }
}
