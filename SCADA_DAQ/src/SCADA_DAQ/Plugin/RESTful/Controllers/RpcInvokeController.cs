/*
 * Exposes a GET liveness probe that returns a fixed code and message, and a POST that passes an
 * RpcRequest to the shared RpcService. The POST records how long the call took in the response's
 * Duration, in milliseconds.
 */
using SCADA.CommonLib;
using SCADA.CommonLib.Service;
using System;
using System.Net.Http;
using System.Web.Http;

namespace SCADA_DAQ.Plugin.RESTful.Controllers
{
    public class RpcInvokeController : ApiController
    {
        static readonly RpcService rpcService = RpcService.GetInstance();

        [HttpGet]
        public object Get()
        {
           return new { code = 2, message = "web api is running" };
        }


        [DeflateCompression]
        [HttpPost]
        public object Invoke([FromBody]RpcRequest request)
        {
            var start = DateTime.Now;

            var rs = rpcService.RpcCall(request);

            rs.Duration = (int)(DateTime.Now - start).TotalMilliseconds;

            return rs;
        }
    }
}
