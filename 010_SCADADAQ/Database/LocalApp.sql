-- 本地应用数据库(SQLite):程序启动时数据库文件不存在则执行本脚本建立
CREATE TABLE IF NOT EXISTS Sys_Service (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    ServiceName_Str TEXT,
    ServiceState_Str TEXT,
    ServiceType_Str TEXT,
    StartTime_Dt DATETIME,
    StartSquence_Int INTEGER DEFAULT 0,
    StartDelay_Int INTEGER DEFAULT 0,
    ServiceDescribe_Str TEXT,
    ServiceMessage_Str TEXT,
    ServiceConfig_Str TEXT,
    IsEnable_Bit BOOLEAN DEFAULT 1,
    CreateUser_Str TEXT,
    CreateDate_Dt DATETIME DEFAULT (datetime('now','localtime')),
    IsSync_Bit BOOLEAN DEFAULT 0
);
