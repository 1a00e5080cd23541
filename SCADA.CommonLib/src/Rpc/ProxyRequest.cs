namespace SCADA.CommonLib
{
    /// <summary>
    /// 代理调用请求: ProxyConfig为空时在本机执行,否则转发到ProxyUrl
    /// </summary>
    public class ProxyRequest : RpcRequest
    {
        /// <summary>
        /// 代理设置
        /// </summary>
        public ProxyConfig ProxyConfig { get; set; }
    }

    /// <summary>
    /// 代理设置
    /// </summary>
    public class ProxyConfig
    {
        /// <summary>
        /// 转发地址
        /// </summary>
        public string ProxyUrl { get; set; }

        /// <summary>
        /// 转发方式 GET/POST/PUT
        /// </summary>
        public string ProxyMethod { get; set; }
    }
}
