using System;

namespace SCADA.CommonLib
{
    /// <summary>
    /// 远程调用响应
    /// </summary>
    public class BaseResponse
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
        /// 响应时间
        /// </summary>
        public DateTime? Timestamp { get; set; }

        /// <summary>
        /// 是否成功
        /// </summary>
        public bool IsSucceed { get; set; }

        /// <summary>
        /// 返回数据
        /// </summary>
        public object Data { get; set; }

        /// <summary>
        /// 错误信息
        /// </summary>
        public Error Error { get; set; }

        /// <summary>
        /// 消息
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// 方法名
        /// </summary>
        public string Method { get; set; }

        /// <summary>
        /// 方法全名
        /// </summary>
        public string MethodFullName { get; set; }

        /// <summary>
        /// 模块名
        /// </summary>
        public string ModuleName { get; set; }

        /// <summary>
        /// 耗时(毫秒)
        /// </summary>
        public int Duration { get; set; }
    }

    /// <summary>
    /// 带类型数据的远程调用响应
    /// </summary>
    public class RpcResponse<T> : BaseResponse
    {
        /// <summary>
        /// 返回数据(与基类Data为同一值)
        /// </summary>
        public new T Data
        {
            get { return base.Data is T t ? t : default(T); }
            set { base.Data = value; }
        }

        public static implicit operator RpcResponse<T>(T data)
        {
            return new RpcResponse<T>() { IsSucceed = true, Timestamp = DateTime.Now, Data = data };
        }

        public static implicit operator T(RpcResponse<T> response)
        {
            return response == null ? default(T) : response.Data;
        }
    }

    /// <summary>
    /// 错误信息
    /// </summary>
    public class Error
    {
        public Error()
        {
        }

        public Error(string message)
        {
            Message = message;
        }

        public Error(string message, int code)
        {
            Message = message;
            Code = code;
        }

        /// <summary>
        /// 错误消息
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// 错误代码
        /// </summary>
        public int Code { get; set; }
    }
}
