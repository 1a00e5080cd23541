using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SCADA.CommonLib.Helper
{
    /// <summary>
    /// Web API 调用助手: 以JSON发送请求,返回调用信封 RpcResponse&lt;T&gt;,
    /// IsSucceed 为HTTP调用是否成功,Data 为按 T 反序列化的响应体,失败时 Error 为错误信息
    /// </summary>
    public class WebApiHelper
    {
        private static readonly ILog Log = LoggerHelper.Logger.CreateLogger(typeof(WebApiHelper));

        public WebApiHelper(string url)
        {
            Url = url;
        }

        /// <summary>
        /// 请求地址
        /// </summary>
        public string Url { get; }

        /// <summary>
        /// 是否输出请求日志
        /// </summary>
        public bool OutputLog { get; set; } = true;

        /// <summary>
        /// 超时(毫秒)
        /// </summary>
        public int Timeout { get; set; } = 30000;

        /// <summary>
        /// GET请求,参数对象的属性作为查询字符串
        /// </summary>
        public RpcResponse<T> GET<T>(object obj)
        {
            return Send<T>(HttpMethod.Get, AppendQuery(Url, obj), null);
        }

        /// <summary>
        /// POST请求,参数对象以JSON作为请求体
        /// </summary>
        public RpcResponse<T> POST<T>(object obj)
        {
            return Send<T>(HttpMethod.Post, Url, obj);
        }

        /// <summary>
        /// PUT请求,参数对象以JSON作为请求体
        /// </summary>
        public RpcResponse<T> PUT<T>(object obj)
        {
            return Send<T>(HttpMethod.Put, Url, obj);
        }

        /// <summary>
        /// 远程过程调用: 向 url POST 一个 RpcRequest(方法名和参数数组),返回对方的响应
        /// </summary>
        public static Task<RpcResponse<T>> RpcInvoke<T>(string url, object[] paras, string method)
        {
            return Task.Run(() =>
            {
                var request = new RpcRequest()
                {
                    RequestId = Guid.NewGuid().ToString(),
                    Timestamp = DateTime.Now,
                    Context = new Context() { Token = "" },
                    RpcPara = new RpcPara() { Method = method, Paras = paras }
                };
                var response = new WebApiHelper(url).POST<RpcResponse<T>>(request);
                if (response.IsSucceed && response.Data != null)
                {
                    return response.Data;
                }
                return new RpcResponse<T>() { IsSucceed = false, Timestamp = DateTime.Now, Error = response.Error, Message = response.Message };
            });
        }

        private static string AppendQuery(string url, object obj)
        {
            if (obj == null)
            {
                return url;
            }
            var jObject = JObject.FromObject(obj);
            var query = string.Join("&", jObject.Properties().Select(t =>
                Uri.EscapeDataString(t.Name) + "=" + Uri.EscapeDataString(t.Value.Type == JTokenType.String ? (string)t.Value : t.Value.Type == JTokenType.Null ? "" : t.Value.ToString(Formatting.None))));
            if (string.IsNullOrEmpty(query))
            {
                return url;
            }
            return url + (url.Contains("?") ? "&" : "?") + query;
        }

        private RpcResponse<T> Send<T>(HttpMethod method, string url, object body)
        {
            var start = DateTime.Now;
            var response = new RpcResponse<T>() { Timestamp = start };
            try
            {
                using (var client = new HttpClient() { Timeout = TimeSpan.FromMilliseconds(Timeout) })
                using (var request = new HttpRequestMessage(method, url))
                {
                    string requestText = null;
                    if (body != null)
                    {
                        requestText = JsonHelper.JsonSerialize(body);
                        request.Content = new StringContent(requestText, Encoding.UTF8, "application/json");
                    }
                    if (OutputLog)
                    {
                        Log.Debug($"{method} {url} {requestText}");
                    }
                    using (var httpResponse = client.SendAsync(request).GetAwaiter().GetResult())
                    {
                        var responseText = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                        if (OutputLog)
                        {
                            Log.Debug($"{method} {url} {(int)httpResponse.StatusCode} {responseText}");
                        }
                        response.IsSucceed = httpResponse.IsSuccessStatusCode;
                        if (httpResponse.IsSuccessStatusCode)
                        {
                            response.Data = JsonHelper.JsonDeserialize<T>(responseText);
                        }
                        else
                        {
                            response.Error = new Error($"{(int)httpResponse.StatusCode} {httpResponse.ReasonPhrase} {responseText}", (int)httpResponse.StatusCode);
                            response.Message = response.Error.Message;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (OutputLog)
                {
                    Log.Error($"{method} {url} 调用失败", ex);
                }
                response.IsSucceed = false;
                response.Error = new Error(ex.GetBaseException().Message);
                response.Message = response.Error.Message;
            }
            response.Duration = (int)(DateTime.Now - start).TotalMilliseconds;
            return response;
        }
    }
}
