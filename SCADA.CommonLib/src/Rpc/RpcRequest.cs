using System;

namespace SCADA.CommonLib
{
    /// <summary>
    /// 远程调用请求
    /// </summary>
    public class RpcRequest
    {
        /// <summary>
        /// 请求ID
        /// </summary>
        public string RequestId { get; set; }

        /// <summary>
        /// 请求客户端
        /// </summary>
        public string Requester { get; set; }

        /// <summary>
        /// 请求时间
        /// </summary>
        public DateTime? Timestamp { get; set; }

        /// <summary>
        /// 上下文
        /// </summary>
        public Context Context { get; set; }

        /// <summary>
        /// 调用的方法及参数
        /// </summary>
        public RpcPara RpcPara { get; set; }
    }

    /// <summary>
    /// 请求上下文
    /// </summary>
    public class Context
    {
        /// <summary>
        /// 令牌
        /// </summary>
        public string Token { get; set; }
    }

    /// <summary>
    /// 调用参数: 方法名和参数(数组按顺序,对象按参数名匹配)
    /// </summary>
    public class RpcPara
    {
        /// <summary>
        /// 方法名
        /// </summary>
        public string Method { get; set; }

        /// <summary>
        /// 参数
        /// </summary>
        public object Paras { get; set; }
    }
}
