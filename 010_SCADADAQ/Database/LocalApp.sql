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

-- RESTful Web API 服务(端口被占用时顺延到下一个空闲端口)
INSERT INTO Sys_Service (ServiceName_Str, ServiceType_Str, StartSquence_Int, ServiceDescribe_Str, ServiceConfig_Str, IsEnable_Bit)
VALUES ('RESTfulService', 'SCADA_DAQ.Plugin.RESTful.RESTfulService', 10, 'RESTful Web API', '{"Port":7888,"EnableSwagger":true,"EnableDirectoryBrowser":false}', 1);
