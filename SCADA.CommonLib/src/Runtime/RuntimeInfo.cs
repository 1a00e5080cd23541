using System;
using SCADA.CommonLib.Data.DIL;

namespace SCADA.CommonLib.Runtime
{
    /// <summary>
    /// 程序运行信息: 数据库、插件查找规则、产品与会话标识。由宿主程序在启动时填写。
    /// </summary>
    public class RuntimeInfo
    {
        /// <summary>
        /// 系统数据库(用户、菜单、权限等)
        /// </summary>
        public IDB GlobalDB { get; set; }

        /// <summary>
        /// 本地应用数据库(服务、任务、统计等)
        /// </summary>
        public IDB LocalAppDB { get; set; }

        /// <summary>
        /// 报警数据库
        /// </summary>
        public IDB AlarmDB { get; set; }

        /// <summary>
        /// 产品标识
        /// </summary>
        public string ProductId { get; set; }

        /// <summary>
        /// 产品名称
        /// </summary>
        public string ProductName { get; set; }

        /// <summary>
        /// 计算机标识(网卡地址)
        /// </summary>
        public string ComputerId { get; set; }

        /// <summary>
        /// 客户端标识
        /// </summary>
        public string ClientId { get; set; }

        /// <summary>
        /// 会话标识
        /// </summary>
        public string SessionId { get; set; }

        /// <summary>
        /// 程序版本
        /// </summary>
        public string UidVersion { get; set; }

        /// <summary>
        /// 主机名
        /// </summary>
        public string HostName { get; set; }

        /// <summary>
        /// CPU使用率
        /// </summary>
        public decimal CpuRate { get; set; }

        /// <summary>
        /// 内存使用量
        /// </summary>
        public decimal Memonry { get; set; }

        /// <summary>
        /// 启动时间
        /// </summary>
        public DateTime StartTime { get; set; }

        /// <summary>
        /// 当前用户
        /// </summary>
        public SysManage.User.User User { get; set; }

        /// <summary>
        /// 菜单类名前缀
        /// </summary>
        public string MenuNameMatch { get; set; }

        /// <summary>
        /// 插件程序集文件名匹配,如 SCADA*.dll
        /// </summary>
        public string DllNameMatch { get; set; }

        /// <summary>
        /// 插件目录,以;分隔
        /// </summary>
        public string PuginPaths { get; set; }

        /// <summary>
        /// 帮助文档路径
        /// </summary>
        public string HelpDocPath { get; set; }

        /// <summary>
        /// 网站根目录
        /// </summary>
        public string WWWRoot { get; set; }
    }
}
