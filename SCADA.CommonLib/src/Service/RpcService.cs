/*
 * Reflection-based remote call dispatcher with a short call history. Objects are registered with
 * RpcService, a single shared instance from Create or GetInstance, which indexes their declared
 * instance methods by a "name+parameter count" key. RpcCall builds the same key from the request's
 * method name and the number of items in its Paras. It resolves the key to an object and method
 * through CallCache or a scan of RemoteMethods, invokes it via ReflectionHelper.InvokeMatchPara
 * and wraps the outcome in a BaseResponse. Every call, failed or not, is recorded as an
 * RpcCallInfo in a queue of roughly the latest ten calls, and is also logged when OutPutCallLog is
 * on.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;
using Newtonsoft.Json.Linq;

using SCADA.CommonLib.Helper;
using System.Collections;
using System.ComponentModel.DataAnnotations;

namespace SCADA.CommonLib.Service
{
    /// <summary>
    /// 远程调用的历史信息
    /// </summary>
    public class RpcCallInfo
    {
        /// <summary>
        /// Sequence number assigned by AddRpcCallLog, counting up from 1 for each recorded call.
        /// </summary>
        public int Index { get; set; }
        /// <summary>
        /// 构造函数
        /// </summary>
        public RpcCallInfo(RpcRequest data, BaseResponse response)
        {
            // Status is "OK" only when the response's IsSucceed is true. A null request or
            // response gives null request fields and "Bad".
            try
            {
                CallInfo = data;
                ResponseInfo = response;
                Timestamp = data?.Timestamp;
                Requester = data?.Requester;
                RequestId = data?.RequestId;
                MethodName = data?.RpcPara?.Method ?? "";
                Status = response?.IsSucceed == true ? "OK" : "Bad";
            }
            catch (Exception)
            {
                // Fallback if copying fails: the stored response is replaced by a generic server
                // error message.
                Status = "Error";
                MethodName = data?.RpcPara?.Method ?? "";
                ResponseInfo = new RpcResponse<string>() { Data = "服务器内部错误" };
            }
        }

        /// <summary>
        /// 状态
        /// </summary>
        public string Status { get; set; }

        public string Host { get; set; }

        /// <summary>
        /// 时间
        /// </summary>
        public DateTime? Timestamp { get; set; }

        /// <summary>
        /// 请求客户端
        /// </summary>
        public string Requester { get; set; }

        /// <summary>
        /// 请求ID
        /// </summary>
        public string RequestId { get; set; }

        /// <summary>
        /// 调用数据
        /// </summary>
        public RpcRequest CallInfo { get; set; }

        /// <summary>
        /// 请求响应
        /// </summary>
        public BaseResponse ResponseInfo { get; set; }

        /// <summary>
        /// 方法名
        /// </summary>
        public string MethodName { get; set; }
    }

    /// <summary>
    /// RPC调用服务
    /// </summary>
    public class RpcService : BaseService
    {
        /// <summary>
        /// Stays null until ServiceConfig is assigned; AddRpcCallLog treats null as logging
        /// switched off.
        /// </summary>
        private RpcServiceConfig config;

        public override ObservableObject ServiceConfig { get => config; set => config = (RpcServiceConfig)value; }
        public override Type ConfigType => typeof(RpcServiceConfig);

        /// <summary>
        /// RPC调用信息
        /// </summary>
        public List<RpcCallInfo> GetRpcCallHistoryInfo()
        {
            // Returns a snapshot copy, so callers can enumerate it while calls keep being
            // recorded.
            return CallHistory.ToList();
        }

        private static RpcService rpcService;

        private static object syncObj = new object();

        /// <summary>
        /// 创建一个实例
        /// </summary>
        /// <returns></returns>
        public static RpcService Create()
        {
            // The lock makes concurrent first calls share one instance.
            lock (syncObj)
            {
                if (rpcService == null)
                {
                    rpcService = new RpcService();
                }
            }
            return rpcService;
        }

        /// <summary>
        /// 调用日志
        /// </summary>
        private ConcurrentQueue<RpcCallInfo> CallHistory { get; set; } = new ConcurrentQueue<RpcCallInfo>();

        /// <summary>
        /// 远程过程调用的方法
        /// </summary>
        public ConcurrentDictionary<object, ILookup<string, MethodInfo>> RemoteMethods { get; private set; } = new ConcurrentDictionary<object, ILookup<string, MethodInfo>>();

        /// <summary>
        /// 方法调用缓存
        /// </summary>
        private ConcurrentDictionary<string, RpcCallMethodCache> CallCache { get; set; } = new ConcurrentDictionary<string, RpcCallMethodCache>();

        /// <summary>
        /// 索引
        /// </summary>
        int index = 1;

        private RpcService()
        {
            rpcService = this;
        }

        /// <summary>
        /// rpc调用
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public BaseResponse RpcCall(RpcRequest data)
        {
            var rpcRequest = data;
            if (rpcRequest?.RpcPara != null)
            {
                #region 参数识别

                // Only the parameter count decides which method is chosen. A missing Paras, or one
                // of another kind such as a single JValue, counts as 0 and passes null parameters.
                var paraCount = 0;
                object objPara = null;
                if (rpcRequest.RpcPara.Paras != null)
                {
                    if (rpcRequest.RpcPara.Paras is JArray array)
                    {
                        paraCount = array.Count;
                        objPara = array;
                    }
                    else if (rpcRequest.RpcPara.Paras is JObject jObject)
                    {
                        paraCount = jObject.Count;
                        var dicPara = new Dictionary<string, object>();
                        foreach (var jItem in jObject)
                        {
                            // Object-form names are upper-cased, so {"id":1,"Name":"a"} becomes
                            // keys ID and NAME with a count of 2.
                            dicPara[jItem.Key.ToUpper()] = jItem.Value;
                        }
                        objPara = dicPara;
                    }
                    else if (rpcRequest.RpcPara.Paras is IList list)
                    {
                        paraCount = list.Count;
                        objPara = list;
                    }
                }

                #endregion 参数识别

                // The key format must match GetRpcMethod's; for example, method " Start " with
                // [1,"a"] gives "Start+2". Only the request side is trimmed.
                var curCallSign = $"{rpcRequest.RpcPara.Method?.Trim()}+{paraCount}";
                // Resolved keys are cached, so the scan runs only for a key not seen yet. A key
                // that resolves to nothing is not cached and is scanned again on each call.
                if (!CallCache.TryGetValue(curCallSign, out var cache))
                {
                    foreach (var item in RemoteMethods)
                    {
                        // The scan does not stop at the first match, so when several registered
                        // objects have this key, the one enumerated last ends up cached. Among
                        // overloads with the same name and count, the first in the lookup is
                        // taken.
                        if (item.Value.Contains(curCallSign))
                        {
                            if (item.Value[curCallSign].Count() > 1)
                            {
                                Log.Warn($"{curCallSign},存在签名数量相同的重载可能导致执行不正确");
                            }
                            cache = new RpcCallMethodCache() { Obj = item.Key, Method = item.Value[curCallSign].FirstOrDefault() };
                            CallCache[curCallSign] = cache;
                        }
                    }
                }
                if (cache != null)
                {
                    try
                    {
                        var method = cache.Method;

                        // A method returning a BaseResponse has it passed back with the request
                        // and method details filled in. Any other return value becomes the Data of
                        // a new successful response.
                        var response = ReflectionHelper.InvokeMatchPara(method, cache.Obj, objPara);
                        if (response is BaseResponse br)
                        {
                            br.RequestId = rpcRequest.RequestId;
                            br.Requester = rpcRequest.Requester;
                            br.Method = method?.Name ?? "";
                            br.MethodFullName = method?.DeclaringType?.FullName ?? "";
                            br.ModuleName = method?.Module.Name ?? "";
                            AddRpcCallLog(data, br);
                            return br;
                        }
                        else
                        {
                            var res = new BaseResponse { RequestId = rpcRequest.RequestId, Timestamp = DateTime.Now, IsSucceed = true, Data = response };
                            res.Method = method?.Name ?? "";
                            res.MethodFullName = method?.DeclaringType?.FullName ?? "";
                            res.ModuleName = method?.Module.Name ?? "";
                            AddRpcCallLog(data, res);
                            return res;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception from the invocation becomes a failed response carrying the
                        // full exception text; the cache entry for the key is kept.
                        var response = new BaseResponse { RequestId = rpcRequest.RequestId, Requester = rpcRequest.Requester, Timestamp = DateTime.Now, IsSucceed = false, Error = new Error(ex.ToString()) };
                        AddRpcCallLog(data, response);
                        return response;
                    }
                }
                else
                {
                    // Reached when no registered object has a method with this name and parameter
                    // count.
                    var response = new BaseResponse { RequestId = rpcRequest.RequestId, Requester = rpcRequest.Requester, Timestamp = DateTime.Now, IsSucceed = false, Error = new Error(curCallSign + "方法没有找到或者没有找到合适的签名") };
                    AddRpcCallLog(data, response);
                    return response;
                }
            }
            else
            {
                // Taken for a null request or a request without RpcPara; it is still recorded in
                // the history.
                Log?.Error($"rpc request is null");
                var response = new BaseResponse { Timestamp = DateTime.Now, IsSucceed = false, Error = new Error("请求的参数是 null") };
                AddRpcCallLog(data, response);
                return response;
            }
        }

        /// <summary>
        /// 添加远程调用日志
        /// </summary>
        /// <param name="rpcRequest"></param>
        /// <param name="response"></param>
        private void AddRpcCallLog(RpcRequest rpcRequest, BaseResponse response)
        {
            while (CallHistory.Count > 10) CallHistory.TryDequeue(out _);
            // The loop above trims the queue to 10 entries, dropping the oldest first, before this
            // one is added. The history therefore holds at most 11 calls.
            var rpcCallInfo = new RpcCallInfo(rpcRequest, response)
            {
                Index = index++
            };
            CallHistory.Enqueue(rpcCallInfo);
            // The whole call record, request and response included, is written as JSON at debug
            // level.
            if (config?.OutPutCallLog == true)
            {
                Log.Debug(rpcCallInfo.FormatJsonSerialize());
            }
        }

        /// <summary>
        /// 获取RPC服务控制柄
        /// </summary>
        /// <returns></returns>
        public static RpcService GetInstance()
        {
            return Create();
        }

        /// <summary>
        /// 注册对象
        /// </summary>
        public void Regiseter(object obj)
        {
            // GetRpcMethod returns null only for a null object, in which case nothing is
            // registered.
            var methods = GetRpcMethod(obj);
            if (methods != null)
            {
                // TryAdd keeps the first registration of an object, so registering it again leaves
                // the stored lookup unchanged. CallCache is not touched here, so keys already
                // cached keep their cached target.
                RemoteMethods.TryAdd(obj, methods);
                foreach (var item in methods)
                {
                    // A group with more than one method means overloads with equal parameter
                    // counts, which RpcCall cannot tell apart.
                    if (item.Count() > 1)
                    {
                        Log?.Warn(obj.GetType().FullName + "中方法" + item.Key + "存在多个签名数量相同的重载可能导致RPC执行错误");
                    }
                }
            }
        }

        /// <summary>
        /// 注销对象
        /// </summary>
        public void UnRegister(object obj)
        {
            if (RemoteMethods.ContainsKey(obj))
            {
                // Cached keys whose target is obj, compared by reference, are removed before the
                // registration itself.
                foreach (var item in CallCache.ToList())
                {
                    if (item.Value.Obj == obj)
                    {
                        CallCache.TryRemove(item.Key, out _);
                    }
                }
                RemoteMethods.TryRemove(obj, out _);
            }
        }

        /// <summary>
        /// 清除调用缓存
        /// </summary>
        public void ClearCache()
        {
            // Drops all registrations, resolved keys and history; objects must be registered again
            // before any call can resolve.
            RemoteMethods.Clear();
            CallCache.Clear();
            while (CallHistory.TryDequeue(out _)) { }
        }

        /// <summary>
        /// 获取RPC调用方法
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static ILookup<string, MethodInfo> GetRpcMethod(object obj)
        {
            if (obj == null)
            {
                return null;
            }
            // DeclaredOnly limits this to methods declared on the object's own type, public and
            // non-public, so inherited methods cannot be called. Property accessors are included,
            // for example get_Name+0.
            return obj.GetType().GetMethods(BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance).Concat(obj.GetType().GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance))
                .ToLookup(t =>
                {
                    // A method Move(int x, int y) is keyed "Move+2", and overloads with the same
                    // parameter count share a key.
                    return $"{t.Name}+{t.GetParameters().Length}";
                }, t => t);
        }

        /// <summary>
        /// 根据类名称获取Method
        /// </summary>
        /// <param name="className"></param>
        /// <returns></returns>
        public ILookup<string, MethodInfo> GetRpcMethodsByClassName(string className)
        {
            // Compares the full name of each registered object's runtime type and returns the
            // first match's lookup, or null when none match.
            return RemoteMethods.FirstOrDefault(t => t.Key.GetType().FullName == className).Value;
        }
    }

    /// <summary>
    /// 调用缓存
    /// </summary>
    internal class RpcCallMethodCache
    {
        /// <summary>
        /// 调用对象
        /// </summary>
        public object Obj { get; set; }
        /// <summary>
        /// 方法信息
        /// </summary>
        public MethodInfo Method { get; set; }
    }

    /// <summary>
    /// Rpc服务设置
    /// </summary>
    public class RpcServiceConfig : ObservableObject
    {
        private bool _OutPutCallLog;
        /// <summary>
        /// 输出调用日志
        /// </summary>
        [AutoViewProperty("输出调用日志", Icon = "MatchLog")]
        public bool OutPutCallLog
        {
            get => _OutPutCallLog;
            set
            {
                // PropertyChanged is raised only when the value actually changes.
                if (value != _OutPutCallLog)
                {
                    _OutPutCallLog = value;
                    OnPropertyChanged(nameof(OutPutCallLog));
                }
            }
        }
    }
}
