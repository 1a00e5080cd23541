-- 全局数据库(SQLite):程序启动时数据库文件不存在则执行本脚本建立
CREATE TABLE IF NOT EXISTS Sys_Table_Comment (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    Type_Str TEXT,
    Group_Str TEXT,
    TableName_Str TEXT,
    Comment_Str TEXT,
    CreateTime_Dt DATETIME
);
