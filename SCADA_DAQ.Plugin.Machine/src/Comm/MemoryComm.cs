/*
 * In-process channel that answers RPC-style calls by calling the local machine server API
 * directly, with no network. RpcCall picks the API method by name and casts the positional
 * parameters. It then converts the result to T by serializing it to JSON and deserializing it.
 * Apart from GetDeviceInfo, each result is read as an RpcResponse wrapper and only its Data is
 * returned. Pause, Resume and SendBytes do nothing, and the route always reports OK.
 */
using SCADA.CommonLib;
using SCADA.CommonLib.Helper;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace SCADA_DAQ.Plugin.Machine.Comm
{
    [DisplayName("内存通道")]
    [Description("采用本机内存通信,IP地址配置为127.0.0.1")]
    public class MemoryComm : SCADA.Comm.BaseRpcComm
    {
        public MemoryComm()
        {
        }

        /// <summary>
        /// ip and port are not stored. Only this constructor sets CommType; the parameterless one
        /// leaves it unset.
        /// </summary>
        public MemoryComm(string ip, int port)
        {
            CommType = "Memory";
        }

        public override void Pause()
        {
        }

        public override void Resume()
        {
        }

        public override bool RouteOK()
        {
            return true;
        }

        /// <summary>
        /// Fetched from the MachineServer singleton on every call, never cached.
        /// </summary>
        private MachineServerApi GetMachineServerApi()
        {
            return MachineServer.GetInstance().MachineServerApi;
        }

        /// <summary>
        /// paras must match the API's order and types. For example, ReadNRegByCount expects
        /// (string, string, int). A wrong type throws InvalidCastException, and a null array throws
        /// NullReferenceException for every known method.
        /// </summary>
        public override T RpcCall<T>(string methodName, object[] paras = null, int timeout = 3000)
        {
            switch (methodName)
            {
                case "GetDeviceInfo":
                    // This result is converted to T directly, not unwrapped from an RpcResponse as
                    // in the other cases.
                    return SCADA.CommonLib.Helper.JsonHelper.JsonDeserialize<T>(SCADA.CommonLib.Helper.JsonHelper.JsonSerialize(GetMachineServerApi().GetDeviceInfo((string)paras[0])));
                case "GetNewListenRegValue":
                    // The JSON round trip turns the API's typed response into RpcResponse<T>, so
                    // the caller's T only has to fit the Data payload.
                    var getNewListenRegValueResp = SCADA.CommonLib.Helper.JsonHelper.JsonDeserialize<SCADA.CommonLib.RpcResponse<T>>
                        (SCADA.CommonLib.Helper.JsonHelper.JsonSerialize(GetMachineServerApi().GetNewListenRegValue((string)paras[0], (DateTime)paras[1])));
                    return getNewListenRegValueResp.Data;
                case "ReadMulReg":
                    var readMulRegResp = SCADA.CommonLib.Helper.JsonHelper.JsonDeserialize<SCADA.CommonLib.RpcResponse<T>>(SCADA.CommonLib.Helper.JsonHelper.JsonSerialize(GetMachineServerApi().ReadMulReg((string)paras[0], (string[])paras[1])));
                    return readMulRegResp.Data;
                case "ResetBit":
                    var resetBitResp = SCADA.CommonLib.Helper.JsonHelper.JsonDeserialize<SCADA.CommonLib.RpcResponse<T>>(SCADA.CommonLib.Helper.JsonHelper.JsonSerialize(GetMachineServerApi().ResetBit((string)paras[0], (string)paras[1])));
                    return resetBitResp.Data;
                case "SetBit":
                    var setBitResp = SCADA.CommonLib.Helper.JsonHelper.JsonDeserialize<SCADA.CommonLib.RpcResponse<T>>(SCADA.CommonLib.Helper.JsonHelper.JsonSerialize(GetMachineServerApi().SetBit((string)paras[0], (string)paras[1])));
                    return setBitResp.Data;
                case "ReadNRegByCount":
                    var readNRegResp = SCADA.CommonLib.Helper.JsonHelper.JsonDeserialize<SCADA.CommonLib.RpcResponse<T>>(SCADA.CommonLib.Helper.JsonHelper.JsonSerialize(GetMachineServerApi().ReadNRegByCount((string)paras[0], (string)paras[1], (int)paras[2])));
                    return readNRegResp.Data;
                case "WriteReg":
                    var writeSignalRegResp = SCADA.CommonLib.Helper.JsonHelper.JsonDeserialize<SCADA.CommonLib.RpcResponse<T>>(SCADA.CommonLib.Helper.JsonHelper.JsonSerialize(GetMachineServerApi().WriteReg((string)paras[0], (string)paras[1], (int[])paras[2])));
                    return writeSignalRegResp.Data;
                case "WriteMulReg":
                    var writeMulRegResp = SCADA.CommonLib.Helper.JsonHelper.JsonDeserialize<SCADA.CommonLib.RpcResponse<T>>(SCADA.CommonLib.Helper.JsonHelper.JsonSerialize(GetMachineServerApi().WriteMulReg((string)paras[0], (Dictionary<string, string>)paras[1])));
                    return writeMulRegResp.Data;
                // An unknown method name ends with default(T): null for reference types, zero for
                // numbers.
                default:
                    break;
            }
            return default;
        }

        public override bool SendBytes(IEnumerable<byte> bytes)
        {
            return true;
        }
    }
}
