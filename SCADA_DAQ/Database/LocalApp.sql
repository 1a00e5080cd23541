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

-- 006 核心服务: 任务调度
CREATE TABLE IF NOT EXISTS Sys_JobScheduler (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    JobName_Str TEXT,
    JobState_Str TEXT,
    JobType_Str TEXT,
    ExcutePolicy_Str TEXT,
    JobParameter_Str TEXT,
    LastExcuteTime_Dt DATETIME,
    NextExcuteTime_Dt DATETIME,
    JobDescribe_Str TEXT,
    JobMessage_Str TEXT,
    TriggerWhenStart_bit BOOLEAN DEFAULT 0,
    IsEnable_Bit BOOLEAN DEFAULT 1,
    NeedRestart_Bit BOOLEAN DEFAULT 0,
    CreateUser_Str TEXT,
    CreateDate_Dt DATETIME DEFAULT (datetime('now','localtime')),
    IsSync_Bit BOOLEAN DEFAULT 0
);
CREATE TABLE IF NOT EXISTS Sys_JobSchedulerExcuteLog (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    JobId_Int INTEGER,
    JobType_Str TEXT,
    ElapsedTime_Dec DECIMAL,
    ExcuteStartTime_Dt DATETIME,
    ExcuteFinishTime_Dt DATETIME,
    NextExcuteTime_Dt DATETIME,
    ExcuteResult_Bit BOOLEAN,
    Message_Str TEXT,
    CreateUser_Str TEXT,
    CreateDate_Dt DATETIME DEFAULT (datetime('now','localtime')),
    IsSync_Bit BOOLEAN DEFAULT 0
);
-- 006 核心服务: 系统运行统计
CREATE TABLE IF NOT EXISTS Sys_User_Session (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    OrgID_Int INTEGER,
    AppName_Str TEXT,
    VersionNumber_Str TEXT,
    SessionID_Str TEXT,
    UserID_Str TEXT,
    HostName_Str TEXT,
    MacAddr_Str TEXT,
    IpAddr_Str TEXT,
    StartTime_Dt DATETIME,
    LastOnLineTime_Dt DATETIME,
    ModifyTime_Dt DATETIME,
    ModifyUser_Str TEXT,
    CreateTime_Dt DATETIME DEFAULT (datetime('now','localtime')),
    CreateUser_Str TEXT,
    Remark_Str TEXT,
    IsEnable BOOLEAN DEFAULT 1,
    IsPhantom_Bit BOOLEAN DEFAULT 0,
    IsSync_bit BOOLEAN DEFAULT 0
);
CREATE TABLE IF NOT EXISTS SysApp_DayStatistics (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    OrgID_Int INTEGER,
    SubINV_Int INTEGER,
    Day_Str TEXT,
    DayStartTime_Dt DATETIME,
    Source_Str TEXT,
    DayEndTime_Dt DATETIME,
    AppName_Str TEXT,
    GroupName_Str TEXT,
    Value_Dec DECIMAL,
    Remark_Str TEXT,
    CreateTime_Dt DATETIME DEFAULT (datetime('now','localtime')),
    CreateUser_Str TEXT,
    IsSync_bit BOOLEAN DEFAULT 0
);
CREATE TABLE IF NOT EXISTS Sys_LocalRunReport (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    SessionID_Str TEXT,
    AppName_Str TEXT,
    HostName_Str TEXT,
    CpuUseRate_Dec DECIMAL,
    MemUsed_Dec DECIMAL,
    OutputQty_Dec DECIMAL,
    OutputPcs_Int INTEGER,
    CreateTime_Dt DATETIME DEFAULT (datetime('now','localtime'))
);
INSERT INTO Sys_JobScheduler (JobName_Str, JobType_Str, ExcutePolicy_Str, JobDescribe_Str, TriggerWhenStart_bit, IsEnable_Bit)
VALUES ('日志清理', 'SCADA_DAQ.Plugin.Core.SystemJob.LogClearJob', '0 0 12 * * ?', '删除30天前的日志文件', 0, 1);
-- 006 核心服务的默认服务行 (MqttService 先于 VersionCheckService 启动)
INSERT INTO Sys_Service (ServiceName_Str, ServiceType_Str, StartSquence_Int, ServiceDescribe_Str, ServiceConfig_Str, IsEnable_Bit) VALUES
('Mqtt Broker', 'SCADA_DAQ.Plugin.Core.Service.MqttBroker', 10, '提供Mqtt Broker服务', '{"Port":1883}', 1),
('Mqtt客户端服务', 'SCADA_DAQ.Plugin.Core.Service.MqttService', 11, '订阅和发布mqtt消息', '{"MqttServer":"127.0.0.1","Port":1883,"UserName":"JALVEVIK","Password":"<SERVICE_PASSWORD>"}', 1),
('版本检查', 'SCADA_DAQ.Plugin.Core.Service.VersionCheckService', 12, '后台检查', NULL, 1),
('WebSocket服务器', 'SCADA_DAQ.Plugin.Core.Service.WebSocketServer', 20, '提供WebSocket服务器服务', '{"Port":7881,"LogLevel":2}', 1),
('Web公共服务', 'SCADA_DAQ.Plugin.Core.Service.WebCommService', 30, 'Web菜单、用户、角色', NULL, 1),
('任务调度服务', 'SCADA_DAQ.Plugin.Core.SystemJob.JobService', 40, '提供任务调度服务', NULL, 1),
('系统运行统计', 'SCADA_DAQ.Plugin.Core.SystemStatictisitc.SystemStaticticsService', 50, '运行时间统计', '{"UpdateInterval":60}', 1),
('冗余服务', 'SCADA_DAQ.Plugin.Core.Service.Redundancy', 60, '提供双机冗余服务', '{"LocalPort":7880,"RemoteAddress":"127.0.0.1","RemotePort":7879,"LogLevel":2}', 0),
('节点服务', 'SCADA_DAQ.Plugin.Core.NodeManage.LocalNodeService', 70, '应答节点发现,扫描局域网内的节点', '{"Port":7888}', 0);

-- RESTful Web API 服务(端口被占用时顺延到下一个空闲端口)
INSERT INTO Sys_Service (ServiceName_Str, ServiceType_Str, StartSquence_Int, ServiceDescribe_Str, ServiceConfig_Str, IsEnable_Bit)
VALUES ('RESTfulService', 'SCADA_DAQ.Plugin.RESTful.RESTfulService', 10, 'RESTful Web API', '{"Port":7888,"EnableSwagger":true,"EnableDirectoryBrowser":false}', 1);

-- 011 Smdc管理服务: 轮询全局库 MELLARIA_Info 中的站点(无配置; 无站点时空转)
INSERT INTO Sys_Service (ServiceName_Str, ServiceType_Str, StartSquence_Int, ServiceDescribe_Str, ServiceConfig_Str, IsEnable_Bit)
VALUES ('Smdc管理服务', 'SCADA_DAQ.Plugin.MellariaManagement.MellariaManagementServer', 90, '轮询各SMDC站点的运行信息', NULL, 1);
-- 008 设备服务: 设备通信(DeviceCfg.json)、Modbus 从站、远程扫码、服务器巡检
INSERT INTO Sys_Service (ServiceName_Str, ServiceType_Str, StartSquence_Int, ServiceDescribe_Str, ServiceConfig_Str, IsEnable_Bit) VALUES
('设备通信服务', 'SCADA_DAQ.Plugin.Machine.MachineServer', 80, '按DeviceCfg.json采集设备数据', NULL, 1),
('Modbus服务器', 'SCADA_DAQ.Plugin.Machine.ModbusSlave.SlaveServer', 81, 'Modbus从站', '{"Port":5502,"DeviceAddress":0,"Protocol":0}', 1),
('远程扫码服务', 'SCADA_DAQ.Plugin.Machine.RemoteScanerServer', 82, '接收远程扫码', NULL, 1),
('巡检服务', 'SCADA_DAQ.Plugin.Machine.ServerInspection.InspectionServer', 83, '服务器巡检任务', NULL, 1);

-- 008 OPC UA 服务端: 发布设备通信服务的设备和监听寄存器(opc.tcp://localhost:端口)
INSERT INTO Sys_Service (ServiceName_Str, ServiceType_Str, StartSquence_Int, ServiceDescribe_Str, ServiceConfig_Str, IsEnable_Bit)
VALUES ('OPCUA 服务器', 'SCADA_DAQ.Plugin.Machine.OpcUa.OpcUaServer', 84, '发布设备寄存器的OPC UA服务端', '{"ServerName":"OpcUAServer","Port":4840,"OutPutDebugLog":false}', 1);
