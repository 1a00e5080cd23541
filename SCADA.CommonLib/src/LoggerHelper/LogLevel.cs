namespace SCADA.CommonLib.LoggerHelper
{
    /// <summary>
    /// Levels are powers of two, so None is 0 and All, 65535, has all their bits set. A bitwise AND
    /// with All matches any level.
    /// </summary>
    public enum LogLevel : int
    {
        /// <summary>
        /// 用于调试程序的小粒度事件消息
        /// 一般认为这些消息在生产环境是没有诊断价值的
        /// </summary>
        Debug = 1,
        /// <summary>
        /// 交互行为等突出描述
        /// 它着重于应用程序的粗粒度事件
        /// </summary>
        Info = 2,
        /// <summary>
        /// 潜在衍生错误的事件
        /// </summary>
        Warn = 4,
        /// <summary>
        /// 路由意外异常错误相关事件
        /// </summary>
        Error = 8,
        /// <summary>
        /// 仍然允许应用程序继续运行的非常严重的错误事件
        /// </summary>
        Fatal = 16,
        /// <summary>
        /// 所有级别的日志都不会处理
        /// </summary>
        None = 0,
        /// <summary>
        /// 所有级别的日志都记录
        /// </summary>
        All = 65535,
    }
}
