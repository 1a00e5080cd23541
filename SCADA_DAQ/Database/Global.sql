-- 全局数据库(SQLite):程序启动时数据库文件不存在则执行本脚本建立
CREATE TABLE IF NOT EXISTS Sys_Table_Comment (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    Type_Str TEXT,
    Group_Str TEXT,
    TableName_Str TEXT,
    Comment_Str TEXT,
    CreateTime_Dt DATETIME
);
CREATE TABLE IF NOT EXISTS Sys_TableManage (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    OrgID_Int INTEGER,
    SubINV_Str TEXT,
    TableName_Str TEXT,
    TableComment_Str TEXT,
    Type_Str TEXT,
    ColumnFullName_Str TEXT,
    ColumnName_Str TEXT,
    ColumnComment_Str TEXT,
    DataType_Str TEXT,
    NormalDisplayName_Str TEXT,
    SpecialDisplayName_Str TEXT,
    IsShow_Bit BOOLEAN,
    ShowQuence_Int INTEGER,
    DisplayFormat_Str TEXT,
    IsReadOnly_Bit BOOLEAN,
    IsVisibility_Bit BOOLEAN,
    StyleKey_Str TEXT,
    IsUserColumn_Bit BOOLEAN,
    Help_Str TEXT,
    Remark_Str TEXT,
    CreateUser_Str TEXT,
    CreateTime_Dt DATETIME DEFAULT (datetime('now','localtime')),
    ModifyTime_Dt DATETIME,
    ModifyUser_Str TEXT,
    IsEnable_Bit BOOLEAN DEFAULT 1,
    IsActive_Bit BOOLEAN DEFAULT 1,
    IsPhantom_Bit BOOLEAN DEFAULT 0
);

-- 界面: 班次、值班人员、节点管理
CREATE TABLE IF NOT EXISTS App_Classes (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    ClassType_Int INTEGER,
    StartTime_Str TEXT,
    ClassesName_Str TEXT,
    EndTime_Str TEXT,
    IsEnable_Bit BOOLEAN DEFAULT 1
);
CREATE TABLE IF NOT EXISTS App_Onduty (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    OrgID_Int INTEGER,
    SubINV_Int INTEGER,
    DutyPerson_Str TEXT,
    Location_Str TEXT,
    Post_Str TEXT,
    Contact_Str TEXT,
    Responsibilities_Str TEXT,
    HeadImage_Str TEXT,
    ClassName_Str TEXT,
    CreateUser_Str TEXT,
    CreateTime_Dt DATETIME DEFAULT (datetime('now','localtime')),
    ModifyTime_Dt DATETIME,
    ModifyUser_Str TEXT,
    Remark_Str TEXT
);
CREATE TABLE IF NOT EXISTS App_LocalNodeManage (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    IsEnable_Bit BOOLEAN DEFAULT 1,
    NodeName_Str TEXT,
    ClientId_Str TEXT,
    Host_Str TEXT,
    ApiPort_Int INTEGER,
    MstscPort_Int INTEGER,
    NodeId_Str TEXT,
    ComputerTag_Str TEXT,
    WWWRoot_Str TEXT,
    ComputerUserName_Str TEXT,
    ComputerPassword_Str TEXT,
    Remark_Str TEXT
);

-- 006 核心服务: 组织、用户、角色、菜单 (Web公共服务)
CREATE TABLE IF NOT EXISTS Base_Org (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    INVOrgID_Int INTEGER,
    INVOrgName_Str TEXT,
    AppName_Str TEXT,
    StartTime_Dt DATETIME DEFAULT (datetime('now','localtime')),
    Remark_Str TEXT
);
CREATE TABLE IF NOT EXISTS Sys_User_UserInfo (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    OrgID_Int INTEGER,
    UserID_Str TEXT,
    UserName_Str TEXT,
    PassWord_Str TEXT,
    UserLevelID_Int INTEGER,
    CreateUser_Str TEXT,
    CreateTime_Dt DATETIME DEFAULT (datetime('now','localtime')),
    ModifyTime_Dt DATETIME,
    ModifyUser_Str TEXT,
    LoginCount_Int INTEGER DEFAULT 0,
    Remark_Str TEXT,
    LastLoginDateTime_Dt DATETIME,
    IsEnable_Bit BOOLEAN DEFAULT 1,
    IsActive_Bit BOOLEAN DEFAULT 1,
    IsPhantom_Bit BOOLEAN DEFAULT 0
);
CREATE TABLE IF NOT EXISTS Sys_User_RoleInfo (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    OrgID_Int INTEGER,
    RoleID_Str TEXT,
    RoleName_Str TEXT,
    ModifyTime_Dt DATETIME,
    ModifyUser_Str TEXT,
    CreateTime_Dt DATETIME DEFAULT (datetime('now','localtime')),
    CreateUser_Str TEXT,
    Remark_Str TEXT,
    IsEnable_Bit BOOLEAN DEFAULT 1,
    IsActive_Bit BOOLEAN DEFAULT 1,
    IsPhantom_Bit BOOLEAN DEFAULT 0
);
CREATE TABLE IF NOT EXISTS Sys_User_UserRole (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    OrgID_Int INTEGER,
    RoleID_Str TEXT,
    UserID_Str TEXT,
    CreateTime_Dt DATETIME DEFAULT (datetime('now','localtime')),
    ModifyTime_Dt DATETIME,
    ModifyUser_Str TEXT,
    CreateUser_Str TEXT,
    Remark_Str TEXT,
    IsEnable_Bit BOOLEAN DEFAULT 0,
    IsActive_Bit BOOLEAN DEFAULT 1,
    IsPhantom_Bit BOOLEAN DEFAULT 0
);
CREATE TABLE IF NOT EXISTS Sys_Menu_Info (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    OrgID_Int INTEGER,
    ShowOrder_Int INTEGER DEFAULT 0,
    MenuID_Str TEXT,
    MenuName_Str TEXT,
    MenuType_Int INTEGER DEFAULT 0,
    LanguageKey_Str TEXT,
    ParentMenuID_Str TEXT,
    ActionName_Str TEXT,
    Parameter_Str TEXT,
    UrlPath_Str TEXT,
    MenuIcon_Str TEXT,
    IconName_Str TEXT,
    CreateUser_Str TEXT,
    CreateTime_Dt DATETIME DEFAULT (datetime('now','localtime')),
    ModifyTime_Dt DATETIME,
    ModifyUser_Str TEXT,
    Remark_Str TEXT,
    IsEnable_Bit BOOLEAN DEFAULT 1,
    IsActive_Bit BOOLEAN DEFAULT 1,
    IsBaseMenu BOOLEAN DEFAULT 0,
    IsPhantom_Bit BOOLEAN DEFAULT 0
);
CREATE TABLE IF NOT EXISTS Sys_User_RoleMenu (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    OrgID_Int INTEGER,
    RoleID_Str TEXT,
    MenuID_Str TEXT,
    AccessType_Int INTEGER DEFAULT 0,
    CreateTime_Dt DATETIME DEFAULT (datetime('now','localtime')),
    CreateUser_Str TEXT,
    ModifyTime_Dt DATETIME,
    ModifyUser_Str TEXT,
    RoleParameter_Str TEXT,
    Remark_Str TEXT,
    IsEnable_Bit BOOLEAN DEFAULT 1,
    IsActive_Bit BOOLEAN DEFAULT 1,
    IsPhantom_Bit BOOLEAN DEFAULT 0,
    IsPop_Bit BOOLEAN DEFAULT 0,
    IsFullScreen_Bit BOOLEAN DEFAULT 0,
    CanClose_Bit BOOLEAN DEFAULT 1,
    AutoStart_Bit BOOLEAN DEFAULT 0,
    UnCloseWhenLogoff_Bit BOOLEAN DEFAULT 0,
    ResidenceTime_Int INTEGER DEFAULT 0
);
CREATE TABLE IF NOT EXISTS Sys_WebMenuSrc (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    MenuName_Str TEXT,
    ModelName_Str TEXT,
    ActionName_Str TEXT,
    IconName_Str TEXT
);
-- 011 Smdc管理: 站点表(IP/端口/远程登录由界面维护,其余列由 MellariaManagementServer 轮询写回)
CREATE TABLE IF NOT EXISTS MELLARIA_Info (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    IP_Str TEXT,
    Port_Int INTEGER DEFAULT 7666,
    RemotePort_Int INTEGER DEFAULT 3389,
    UserName_Str TEXT,
    PassWord_Str TEXT,
    RunStatus_Str TEXT DEFAULT '未启动',
    MachineName_Str TEXT,
    ProjectName_Str TEXT,
    StartTime_Dt DATETIME,
    RunningTime_Str TEXT,
    IOCount_Int INTEGER DEFAULT 0,
    TagCount_Int INTEGER DEFAULT 0,
    DeviceCount_Int INTEGER DEFAULT 0,
    DeviceRunCount_Int INTEGER DEFAULT 0,
    CPULoad_Dec DECIMAL DEFAULT 0,
    ServiceMemory_Dec DECIMAL DEFAULT 0,
    OSVersion_Str TEXT,
    SN_Str TEXT,
    AuthorizationStatus_Str TEXT,
    Version_Str TEXT,
    ProductType_Str TEXT,
    UpdateTime_Dt DATETIME
);
-- 用户-角色、角色-菜单的关联行随用户、角色、菜单的新增而建立(默认未授权)
CREATE TRIGGER IF NOT EXISTS TR_UserInfo_Insert AFTER INSERT ON Sys_User_UserInfo
BEGIN
    INSERT INTO Sys_User_UserRole (OrgID_Int, RoleID_Str, UserID_Str, IsEnable_Bit)
    SELECT NEW.OrgID_Int, RoleID_Str, NEW.UserID_Str, 0 FROM Sys_User_RoleInfo;
END;
CREATE TRIGGER IF NOT EXISTS TR_RoleInfo_Insert AFTER INSERT ON Sys_User_RoleInfo
BEGIN
    INSERT INTO Sys_User_UserRole (OrgID_Int, RoleID_Str, UserID_Str, IsEnable_Bit)
    SELECT NEW.OrgID_Int, NEW.RoleID_Str, UserID_Str, 0 FROM Sys_User_UserInfo;
    INSERT INTO Sys_User_RoleMenu (OrgID_Int, RoleID_Str, MenuID_Str, AccessType_Int)
    SELECT NEW.OrgID_Int, NEW.RoleID_Str, MenuID_Str, 0 FROM Sys_Menu_Info;
END;
CREATE TRIGGER IF NOT EXISTS TR_MenuInfo_Insert AFTER INSERT ON Sys_Menu_Info
BEGIN
    INSERT INTO Sys_User_RoleMenu (OrgID_Int, RoleID_Str, MenuID_Str, AccessType_Int)
    SELECT OrgID_Int, RoleID_Str, NEW.MenuID_Str, 0 FROM Sys_User_RoleInfo;
END;
CREATE VIEW IF NOT EXISTS V_User_D_UserInfo AS
SELECT ID, UserName_Str, Remark_Str, OrgID_Int, LastLoginDateTime_Dt, LoginCount_Int, IsEnable_Bit, UserID_Str
FROM Sys_User_UserInfo;
CREATE VIEW IF NOT EXISTS V_Sys_F_UserRole AS
SELECT UR.ID, UR.OrgID_Int, UR.RoleID_Str, UR.UserID_Str, UR.CreateTime_Dt, UR.ModifyTime_Dt, R.Remark_Str,
       UR.IsEnable_Bit, UR.IsActive_Bit, U.UserName_Str, R.RoleName_Str, R.OrgID_Int AS RoleOrgID_Int
FROM Sys_User_UserRole UR
JOIN Sys_User_RoleInfo R ON R.RoleID_Str = UR.RoleID_Str
LEFT JOIN Sys_User_UserInfo U ON U.UserID_Str = UR.UserID_Str;
CREATE VIEW IF NOT EXISTS V_Sys_F_MenuInfo AS
SELECT M.*, P.MenuName_Str AS ParentMenuName_Str,
       COALESCE(P.ShowOrder_Int, M.ShowOrder_Int) AS ParentMenuShowOrder_Int,
       M.ShowOrder_Int AS OrderOnly_Int,
       CASE WHEN IFNULL(M.ParentMenuID_Str, '') = '' THEN 1 ELSE 0 END AS IsParent_Bit
FROM Sys_Menu_Info M
LEFT JOIN Sys_Menu_Info P ON P.MenuID_Str = M.ParentMenuID_Str;
CREATE VIEW IF NOT EXISTS V_Sys_F_RoleMenu AS
SELECT RM.ID, RM.OrgID_Int, RM.RoleID_Str, R.RoleName_Str, RM.MenuID_Str, M.MenuName_Str, M.LanguageKey_Str,
       M.ParentMenuID_Str, M.ParentMenuName_Str, M.ParentMenuShowOrder_Int, M.ShowOrder_Int, M.OrderOnly_Int,
       M.IsParent_Bit, RM.AccessType_Int AS SelfAccessType_Int, PRM.AccessType_Int AS ParentAccessType_Int,
       RM.IsActive_Bit, RM.IsPop_Bit, RM.IsFullScreen_Bit, RM.CanClose_Bit, RM.AutoStart_Bit, RM.ResidenceTime_Int,
       RM.AccessType_Int, M.ActionName_Str, RM.RoleParameter_Str, M.Parameter_Str, RM.UnCloseWhenLogoff_Bit,
       RM.Remark_Str, M.MenuType_Int, M.UrlPath_Str, M.MenuIcon_Str, M.IconName_Str
FROM Sys_User_RoleMenu RM
JOIN Sys_User_RoleInfo R ON R.RoleID_Str = RM.RoleID_Str
JOIN V_Sys_F_MenuInfo M ON M.MenuID_Str = RM.MenuID_Str
LEFT JOIN Sys_User_RoleMenu PRM ON PRM.RoleID_Str = RM.RoleID_Str AND PRM.MenuID_Str = M.ParentMenuID_Str;
CREATE VIEW IF NOT EXISTS V_Sys_F_UserMenu AS
SELECT UR.UserID_Str, RM.RoleID_Str, RM.RoleName_Str, RM.MenuName_Str, RM.LanguageKey_Str, RM.ShowOrder_Int,
       RM.OrderOnly_Int, RM.IsParent_Bit, RM.ParentMenuName_Str, RM.OrgID_Int, RM.MenuID_Str, RM.ParentMenuID_Str,
       RM.ParentMenuShowOrder_Int, RM.ActionName_Str, UR.IsEnable_Bit, RM.Parameter_Str, RM.RoleParameter_Str,
       RM.AccessType_Int, RM.IsActive_Bit, RM.IsFullScreen_Bit, RM.IsPop_Bit, RM.CanClose_Bit, RM.AutoStart_Bit,
       RM.ResidenceTime_Int, RM.UnCloseWhenLogoff_Bit, RM.Remark_Str, RM.MenuType_Int, RM.UrlPath_Str,
       RM.MenuIcon_Str, RM.IconName_Str
FROM Sys_User_UserRole UR
JOIN V_Sys_F_RoleMenu RM ON RM.RoleID_Str = UR.RoleID_Str
WHERE UR.IsEnable_Bit = 1;
-- 默认管理员(登录所需):用户 admin,初始密码 123456(首次登录须修改),角色 admin;
-- 授予"系统管理"分组下的"菜单管理"全部权限(菜单界面只列出分组内的菜单),其余菜单由此界面建立
INSERT INTO Sys_User_RoleInfo (RoleID_Str, RoleName_Str) VALUES ('admin', 'admin');
INSERT INTO Sys_User_UserInfo (UserID_Str, UserName_Str, PassWord_Str) VALUES ('admin', 'admin', '123456');
UPDATE Sys_User_UserRole SET IsEnable_Bit = 1 WHERE UserID_Str = 'admin' AND RoleID_Str = 'admin';
INSERT INTO Sys_Menu_Info (MenuID_Str, MenuName_Str, MenuType_Int, ShowOrder_Int)
VALUES ('3b9e6d41-7c2f-4a58-b0e3-5f1d8c2a9e60', '系统管理', 0, 100);
INSERT INTO Sys_Menu_Info (MenuID_Str, MenuName_Str, MenuType_Int, ActionName_Str, ShowOrder_Int, ParentMenuID_Str)
VALUES ('8d7f3c2a-0b5e-4f1d-9a6c-3e2b1f0a4c7d', '菜单管理', 0, 'SCADA_DAQ.Plugin.CoreUI.Menu.UctFrmMenuManage', 100, '3b9e6d41-7c2f-4a58-b0e3-5f1d8c2a9e60');
UPDATE Sys_User_RoleMenu SET AccessType_Int = 5 WHERE RoleID_Str = 'admin';

-- 008 设备服务: 报警码、报警记录、设备运行状态履历、常量寄存器 (报警数据库 RuntimeInfo.AlarmDB 由本脚本建立)
CREATE TABLE IF NOT EXISTS Base_AlarmCode (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    OrgID_Int INTEGER,
    AlarmCode_Str TEXT,
    AlarmType_Str TEXT,
    AlarmDesc_Str TEXT,
    Help_Str TEXT,
    Remark_Str TEXT,
    CreateUser_Str TEXT,
    CreateTime_Dt DATETIME DEFAULT (datetime('now','localtime')),
    ModifyTime_Dt DATETIME,
    ModifyUser_Str TEXT
);
CREATE TABLE IF NOT EXISTS Base_AlarmLog (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    OrgID_Int INTEGER,
    AlarmId_Str TEXT,
    AlarmCode_Str TEXT,
    AlarmType_Str TEXT,
    AlarmDesc_Str TEXT,
    Help_Str TEXT,
    Helper_Str TEXT,
    DeviceId_Str TEXT,
    Variable_Str TEXT,
    TriggerParameter_Str TEXT,
    TriggedTime_Dt DATETIME,
    RecoverTime_Dt DATETIME,
    Duration_Str TEXT,
    Duration_Int INTEGER,
    IsClosed_Bit BOOLEAN DEFAULT 0,
    Remark_Str TEXT,
    CreateUser_Str TEXT,
    CreateTime_Dt DATETIME DEFAULT (datetime('now','localtime')),
    ModifyTime_Dt DATETIME,
    ModifyUser_Str TEXT
);
CREATE VIEW IF NOT EXISTS V_Base_AlarmLog AS
SELECT ID, OrgID_Int, AlarmId_Str, AlarmCode_Str, AlarmType_Str, AlarmDesc_Str, Help_Str, Helper_Str, DeviceId_Str,
       Variable_Str, TriggedTime_Dt, RecoverTime_Dt, Duration_Str, Duration_Int, IsClosed_Bit, Remark_Str,
       CreateUser_Str, CreateTime_Dt, ModifyTime_Dt, ModifyUser_Str
FROM Base_AlarmLog;
CREATE TABLE IF NOT EXISTS Base_DeviceStateResume (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    NodeId_Str TEXT,
    StateId_Str TEXT,
    DeviceId_Str TEXT,
    StateCode_Int INTEGER,
    StartTime_Dt DATETIME,
    EndTime_Dt DATETIME,
    Duration_Str TEXT,
    Duration_Int INTEGER,
    IsOpen_Bit BOOLEAN DEFAULT 0,
    Remark_Str TEXT,
    CreateTime_Dt DATETIME DEFAULT (datetime('now','localtime'))
);
CREATE TABLE IF NOT EXISTS Base_ConstReg (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    NodeId_Str TEXT,
    DeviceId_Str TEXT,
    Variable_Str TEXT,
    Path_Str TEXT,
    DataType_Str TEXT,
    Value_Str TEXT,
    Unit_Str TEXT,
    Annotation_Str TEXT,
    ModifyTime_Dt DATETIME
);

-- 008 服务器巡检 (全局数据库 RuntimeInfo.GlobalDB)
CREATE TABLE IF NOT EXISTS SVR_Inspection (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    IsEnable_Bit BOOLEAN DEFAULT 1,
    TaskName_Str TEXT,
    ServerName_Str TEXT,
    ServerType_Str TEXT,
    ServerUrl_Str TEXT,
    RelationRobot_Str TEXT,
    NotifyUser_Str TEXT,
    InspectionParameter_Str TEXT,
    InspectionResult_Int INTEGER,
    InspectionReport_Str TEXT,
    InspectionTime_Dt DATETIME,
    ElapsedMilliseconds_Int INTEGER
);
CREATE TABLE IF NOT EXISTS SVR_Inspection_Relation (
    ID TEXT PRIMARY KEY,
    InspectionID INTEGER,
    ResType_Str TEXT,
    ResName_Str TEXT
);
CREATE TABLE IF NOT EXISTS SVR_InspectionLog (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    TaskName_Str TEXT,
    ServerName_Str TEXT,
    InspectionContent_Str TEXT,
    InspectionResult_Int INTEGER,
    InspectionReport_Str TEXT,
    InspectionTime_Dt DATETIME,
    ElapsedMilliseconds_Int INTEGER
);
