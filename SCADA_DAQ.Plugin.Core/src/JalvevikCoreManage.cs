/*
 * Sends this application's status messages to a remote RPC endpoint: its online report, fatal
 * error reports and replies to remote control requests. Each message is posted to WebHost plus
 * /api/RpcInvoke/Invoke as an RpcRequest whose RpcPara names the server method and carries one
 * argument. ReportAppInfo and FalatReport first ping the WebServer host through CheckServer and
 * give up quietly when it does not answer. RemoteControlResponse skips that check. AppRuntime must
 * be assigned before any call, because every method reads its SystemConfig.
 */
using SCADA.CommonLib;
using SCADA.CommonLib.Helper;
using System;
using System.Net.NetworkInformation;

namespace SCADA_DAQ.Plugin.Core
{
    /// <summary>
    /// JalvevikCore插件业务逻辑
    /// </summary>
    public static class JalvevikCoreManage
    {     
        /// <summary>
        /// 程序上下文
        /// </summary>
        public static IApp AppRuntime { get; set; }
        /// <summary>
        /// 程序上线上报
        /// </summary>
        /// <param name="appinfo">应用模型</param>
        /// <param name="appName">注册的应用名称</param>
        /// <returns>true/false</returns>
        public static bool ReportAppInfo(object appinfo, out string appName)
        {
            // The out parameter must be assigned on every return path, so it is set to null before
            // the early false return taken when the ping fails.
            appName = null;
            //如果服务器未连接，则直接退出
            if (!CheckServer())
            {
                return false;
            }
            WebApiHelper webApi = new WebApiHelper(AppRuntime.SystemConfig.WebHost + "/api/RpcInvoke/Invoke");
            // Output logging is turned off for this call, while RemoteControlResponse keeps the
            // helper's default.
            webApi.OutputLog = false;
            var requestData = new RpcRequest
            {
                Context = new Context { Token = "" },
                RpcPara = new RpcPara { Method = "AppReportSelf", Paras = new object[] { appinfo } }
            };
            // The helper wraps the server's own RpcResponse<string> in another RpcResponse, so
            // IsSucceed and Data here belong to the outer transport result.
            RpcResponse<RpcResponse<string>> resp = webApi.POST<RpcResponse<string>>(requestData);

            if (resp.IsSucceed)
            {
                appName = (string)resp.Data;
            }
            return resp?.IsSucceed ?? false;
        }
        /// <summary>
        /// 检查伙伴服务器是否能通信
        /// </summary>
        /// <returns></returns>
        private static bool CheckServer()
        {
            try
            {
                //ping ip地址
                using (Ping p = new Ping())
                {
                    // The ping goes to WebServer, not to WebHost used for the POST, with a 500 ms
                    // timeout. Any exception, such as one for a null or unresolvable host name, is
                    // caught below and counted as unreachable.
                    PingReply pr = p.Send(AppRuntime.SystemConfig.WebServer, 500);
                    return pr.Status == IPStatus.Success;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }
        /// <summary>
        /// 应用上报一个错误，服务器登记，并且触发自动处理规则
        /// </summary>
        /// <param name="exception">错误 "AppName#Device#Message"</param>
        public static void FalatReport(object exception)
        {
            //如果服务器未连接，则直接退出
            if (!CheckServer())
            {
                return;
            }
            WebApiHelper webApi = new WebApiHelper(AppRuntime.SystemConfig.WebHost + "/api/RpcInvoke/Invoke");
            webApi.OutputLog = false;
            var requestData = new RpcRequest
            {
                Context = new Context { Token = "" },
                RpcPara = new RpcPara { Method = "AppFatalReport", Paras = new object[] { exception } }
            };
            // The response is discarded, so the caller gets no sign of whether the report was
            // registered.
            webApi.POST<RpcResponse<bool>>(requestData);
        }

        /// <summary>
        /// 远程控制响应
        /// </summary>
        /// <param name="response"></param>
        public static void RemoteControlResponse(BaseResponse response)
        {
            // There is no ping check first, so this POST is attempted even when the server cannot
            // be reached.
            WebApiHelper webApi = new WebApiHelper(AppRuntime.SystemConfig.WebHost + "/api/RpcInvoke/Invoke");

            var requestData = new RpcRequest
            {
                Context = new Context { Token = "" },
                RpcPara = new RpcPara { Method = "RemoteControlResponse", Paras = new object[] { response } }
            };
            webApi.POST<RpcResponse<bool>>(requestData);
        }
    }
}
