/*
 * Relays a ProxyRequest either to the local RPC service or, when it carries a ProxyConfig, to
 * another HTTP endpoint through WebApiHelper. Either way, the returned response is stamped with
 * the elapsed milliseconds, and the DeflateCompression filter may gzip it.
 */
using SCADA.CommonLib;
using SCADA.CommonLib.Helper;
using SCADA.CommonLib.Service;
using System;
using System.Net.Http;
using System.Web.Http;

namespace SCADA_DAQ.Plugin.RESTful.Controllers
{
    public class ProxyInvokeController : ApiController
    {
        /// <summary>
        /// One instance shared by all requests, since a controller lives for a single request.
        /// </summary>
        static readonly RpcService rpcService = RpcService.GetInstance();
         [DeflateCompression]
        [HttpPost]
        public object ProxyInvoke([FromBody]ProxyRequest request)
        {
            var start = DateTime.Now;

            if (request.ProxyConfig == null)
            {
                var rs =  rpcService.RpcCall(request);

                rs.Duration = (int)(DateTime.Now - start).TotalMilliseconds;

                return rs;
            }
            else
            {
                var helper = new WebApiHelper(request.ProxyConfig.ProxyUrl);
                RpcResponse<object> rs;
                // The method comparison ignores case; anything other than GET or PUT, including
                // DELETE, is sent as POST.
                if (request.ProxyConfig.ProxyMethod.ToUpper() == "GET")
                {
                    rs =  helper.GET<object>(request);
                }
                else if (request.ProxyConfig.ProxyMethod.ToUpper() == "PUT")
                {
                    rs =  helper.PUT<object>(request);
                }
                else
                {
                    rs =  helper.POST<object>(request);
                }


                // Here the duration includes the remote round trip.
                rs.Duration = (int)(DateTime.Now - start).TotalMilliseconds;

                return rs;
            }



        }
    }
}
