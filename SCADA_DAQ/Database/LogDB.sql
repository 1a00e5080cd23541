-- 日志数据库(SQLite, Data/logdb.db):程序每次启动时执行本脚本,表不存在则建立
-- Log: log4net 写入(log4net.config 的 LogDB);Log_Statistics: 日志查询界面按小时/天统计的条数
CREATE TABLE IF NOT EXISTS Log (
    TimeStamp DATETIME,
    Thread TEXT,
    Level TEXT,
    Logger TEXT,
    Message TEXT,
    Exception TEXT
);
CREATE TABLE IF NOT EXISTS Log_Statistics (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    TimeFlag_Str TEXT,
    StartTime_Dt DATETIME,
    EndTime_Dt DATETIME,
    Source_Str TEXT,
    AppName_Str TEXT,
    GroupName_Str TEXT,
    Value_Dec DECIMAL,
    Unit_Str TEXT,
    Remark_Str TEXT
);
