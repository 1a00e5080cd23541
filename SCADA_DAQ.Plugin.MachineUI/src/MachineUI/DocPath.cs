namespace SCADA_DAQ.Plugin.MachineUI
{
   
    /// <summary>
    /// Help-page paths, each a "number-title" string. An empty value means that setting has no help
    /// page assigned.
    /// </summary>
    class DocPath
    {

        //设置类

        //设备
        /// <summary>
        /// 设备配置文件
        /// </summary>
        public const string Dev_DevcieCofig = @"3-设备配置";
        /// <summary>
        /// 扫码枪
        /// </summary>
        public const string Dev_ScanReader = @"32-扫码枪";
        /// <summary>
        /// 注释
        /// </summary>
        public const string Dev_Comment = @"33-注释";

        /// <summary>
        /// 数据库资源
        /// </summary>
        public const string Dev_DataBaseResource = @"34-数据库资源";

        /// <summary>
        /// 数据库同步
        /// </summary>
        public const string Dev_DataSync = @"36-数据库同步";

        /// <summary>
        /// 端口转发
        /// </summary>
        public const string Dev_PortTran = @"37-端口转发";

        /// <summary>
        /// Web钩子配置
        /// </summary>
        public const string Dev_WebHooks = @"";

        /// <summary>
        /// 数据字典
        /// </summary>
        public const string Dev_DataDic = @"";

        /// <summary>
        /// 报警代码
        /// </summary>
        public const string Dev_AlarmCode = @"";

        /// <summary>
        /// 消息机器人
        /// </summary>
        public const string Dev_MsgRobot = @"311-消息机器人";

        
        /// <summary>
        /// 账号管理
        /// </summary>
        public const string Dev_AccountManagement = @"312-账号管理";



    }
}
