/*
 * Exposes an OPC DA server as a SCADA device. The constructor takes the server configuration from
 * an OpcDaComm and connects. BeginListen builds an OPC group that holds every listened register as
 * an item, does a synchronous device read to fill those registers, and from then on relies on the
 * group's DataChanged notifications to keep them current. Registers and items are linked by using
 * the register name's hash code as the item ClientId, which _opcItemToRegNameMap and _regGroup
 * resolve back to names and groups. WriteObject finds a register's group and item ServerId and
 * writes synchronously, and OnScan reports whether the server answers with an accepted state.
 */
using OPC.Data;
using OPC.Data.Class;
using OPC.Data.Enum;
using OPC.Data.Struct;
using SCADA.Attr;
using SCADA.Comm;
using SCADA.Drive;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace SCADA.OpcDa
{
    [Company("OPC")]
    [DisplayName("OpcDa设备")]
    [Description("此协议支持OpcDa")]
    [DefaultCommWay(typeof(OpcDaComm))]
    public class OpcDaDevice : VirtualDevice
    {
        /// <summary>
        /// 设备地址
        /// </summary>
        private List<string> address { get; set; } = new List<string>();

        /// <summary>
        /// 用于记录最后一次关键通讯的时间
        /// 用于解决丢包问题
        /// </summary>
        private DateTime _lastReceiveTime { get; set; }

        /// <summary>
        /// Opc相关配置
        /// </summary>
        private OpcDaConfig _protocolConfig;

        /// <summary>
        /// Taken from the comm in the constructor; null when the comm is not an OpcDaComm.
        /// </summary>
        public OpcDaConfig OpcDaConfig { get; private set; }
        /// <summary>
        /// Stays null when no configuration was found, in which case OnScan returns false and
        /// AddOpcGroup's null dereference is caught and turned into false.
        /// </summary>
        private OPCServer _opcServer = null;

        /// <summary>
        /// 监控Item的数据的[OpcGroup, [KeyValuePair<寄存器名称, KeyValuePair<ItemId,ServerID>>]]
        /// 用于通过Group查找Group属下的所有Item集合, 便于批量更新和管理
        /// </summary>
        private Dictionary<OPCGroup, IList<OPCItemResult>> _opcGroupItems;

        /// <summary>
        /// 仅用于写入的只写的[OpcGroup, [KeyValuePair<寄存器名称, KeyValuePair<ItemId, ServerID>>]]
        /// </summary>
        private Dictionary<OPCGroup, IList<OPCItemResult>> _onlyWriteOpcGroupItems;

        /// <summary>
        /// 记录 OpcItem与寄存器名称之间的匹配关系, 用于当Item发生变更时, 根据Item获取到关联的寄存器的名称, 便于刷新寄存器中的数据记录
        /// </summary>
        private Dictionary<int, string> _opcItemToRegNameMap;

        /// <summary>
        /// 记录 OpcGroup和其中的寄存器直接的关系
        /// </summary>
        private Dictionary<string, OPCGroup> _regGroup;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="comm"></param>
        /// <param name="address">设备地址(设备编号)</param>
        public OpcDaDevice(IComm comm, int address)
        {
            // When a configuration exists, the server and all lookup maps are created and Connect
            // is called here. Without one, they stay null and only Comm is set.
            if (_opcServer == null)
            {
                OpcDaConfig = (comm as OpcDaComm)?.OpcDaConfig;
                if (OpcDaConfig != null)
                {
                    _opcServer = new OPCServer(OpcDaConfig);
                    _opcGroupItems = new Dictionary<OPCGroup, IList<OPCItemResult>>();
                    _onlyWriteOpcGroupItems = new Dictionary<OPCGroup, IList<OPCItemResult>>();
                    _opcItemToRegNameMap = new Dictionary<int, string>();
                    _regGroup = new Dictionary<string, OPCGroup>();
                    _opcServer.Connect();
                }
                Comm = comm;
            }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="comm"></param>
        /// <param name="address">设备地址(设备编号)</param>
        public OpcDaDevice(IComm comm, string address)
            : this(comm, 0)
        {
        }

        protected override bool OnScan()
        {
            // The scan does no polling of values, which arrive through DataChanged; it only checks
            // server health.
            return CheckOpcServerLoop(null);
        }

        public override void BeginListen(string regNames, int pollTime = 500)
        {
            if (RegAnnotations.Count > 0)
            {
                // Precedence: annotated registers of kind In win; otherwise the pipe-separated
                // string is used, e.g. "|A| B|" becomes ["A","B"]; otherwise an empty list.
                BeginListen(RegAnnotations.Where(t => t.Value.RegKind == RegKind.In).Select(t => t.Key).ToList(), pollTime);
            }
            else if (!string.IsNullOrEmpty(regNames))
            {
                BeginListen(regNames.Trim('|').Split('|').Select(t => t.Trim()).ToList(), pollTime);
            }
            else
                BeginListen(new List<string>(), pollTime);
            //刷新监控对象
            AddOpcGroup(ListenReg.Select(t => t.Key).ToList(), Math.Min(pollTime, 1000));
        }

        public override bool OnBeforeScan(List<string> regNames)
        {
            // Each name becomes a read-only register shown as a string with initial value 0;
            // RefreshReg later replaces the view type with one that matches the value read.
            address = regNames;
            foreach (var item in regNames)
            {
                var info = new RegInfo(this, item, 0);
                info.Comment.ViewType = RegViewType.String;
                info.Comment.IsReadOnly = true;
                AddVarToListenReg(item, info);
            }
            return true;
        }

        public override void Dispose()
        {
            // The base is disposed first, then the OPC server connection is closed if one was
            // created.
            base.Dispose();
            if (_opcServer != null)
            {
                _opcServer.DisConnect();
            }
        }

        private bool CheckOpcServerLoop(object status)
        {
            try
            {
                if (_opcServer == null)
                {
                    return false;
                }

                // A failed status call counts as unhealthy.
                if (!_opcServer.GetStatus(out var opcServerStatus))
                {
                    return false;
                }

                // Only the TEST, NOCONFIG, RUNNING and SUSPENDED states pass; any other state,
                // such as a failed server, makes the scan return false.
                if (opcServerStatus.dwServerState != OPCSERVERSTATE.OPC_STATUS_TEST &&
                    opcServerStatus.dwServerState != OPCSERVERSTATE.OPC_STATUS_NOCONFIG &&
                    opcServerStatus.dwServerState != OPCSERVERSTATE.OPC_STATUS_RUNNING &&
                    opcServerStatus.dwServerState != OPCSERVERSTATE.OPC_STATUS_SUSPENDED)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                // A COM exception, typically from a lost server connection, is reported as
                // unhealthy.
                if (ex is COMException)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 给指定的Group添加要监控或管理的Item
        /// </summary>
        /// <param name="opcGroup"></param>
        /// <param name="regs"></param>
        /// <returns></returns>
        private OPCItemResult[] AddOpcGroupItems(OPCGroup opcGroup, IList<string> regs)
        {
            var opcGroups = new List<OPCItem>(regs.Count);
            // Each register is mapped from its hash-code ClientId to its name and from its name to
            // the group before the items are sent. A register name already present in either map
            // makes Add throw, which AddOpcGroup turns into false.
            for (short i = 0; i < regs.Count; i++)
            {
                string reg = regs[i];
                OPCItem itemVal = CreateOpcGroupItem(reg, i);
                opcGroups.Add(itemVal);
                _opcItemToRegNameMap.Add(itemVal.ClientId, reg);
                _regGroup.Add(reg, opcGroup);
            }

            // The returned results are in the same order as regs, which GetWriteItemKeyValues
            // relies on when it indexes them.
            return opcGroup.AddItems(opcGroups.ToArray(), true);
        }

        /// <summary>
        /// 根据包含Opc的特殊地址格式创建Item监控或管理对象
        /// </summary>
        /// <param name="address"></param>
        /// <param name="index">Item索引, 避免一个Group中存在多个相同寄存器</param>
        /// <returns></returns>
        private OPCItem CreateOpcGroupItem(string address, short index)
        {
            // ClientId is the name's hash code, so the same address always yields the same id, and
            // RefreshReg can map notifications back to the register. wReserved carries the
            // position within the group.
            return new OPCItem
            {
                bActive = true,
                ClientId = address.GetHashCode(),
                ItemID = address,
                szAccessPath = string.Empty,
                vtRequestedDataType = 0,
                wReserved = index,
                dwBlobSize = 0,
                pBlob = IntPtr.Zero
            };
        }

        /// <summary>
        /// 添加Group
        /// </summary>
        /// <param name="regNames">监控的寄存器名称(PLC变量名/OPCITEM名)</param>
        /// <param name="updateRate">Opc监控速率(ms)</param>
        /// <returns></returns>
        private bool AddOpcGroup(List<string> regNames, int updateRate)
        {
            try
            {
                // Both the group name and the group's client handle come from the list instance's
                // hash code.
                var groupName = "RWOpcGroup_" + regNames.GetHashCode();
                var opcGroup = _opcServer.AddGroup(groupName, regNames.GetHashCode(), updateRate, 0f, true);
                if (opcGroup == null)
                {
                    return false;
                }
                // Asynchronous callbacks are initialised and DataChanged is attached before the
                // items are added, so notifications for the new items reach RefreshReg.
                opcGroup.InitAsyn();
                opcGroup.DataChanged += OpcGroupDataChanged; //设置监控回调

                IList<OPCItemResult> items = AddOpcGroupItems(opcGroup, regNames);
                // A group whose item adding yields nothing is not recorded in _opcGroupItems,
                // although the name maps were already filled.
                if (items == null || items.Count == 0)
                {
                    return false;
                }
                _opcGroupItems.Add(opcGroup, items);

                // The first read goes to the device rather than the cache so the registers start
                // with current values.
                var syncValues = opcGroup.SyncReadItems(OPCDATASOURCE.OPC_DS_DEVICE, items.Select(m => m.ServerId).ToArray());
                //由于初次连接OPC时需要进行一次同步读,此时方便将Item中的ClientId设置为对应Reg的HashCode, 以便更新ListenReg
                //此后的OnDataChanged事件的Item中带有Reg对应的ClientId, 可以根据该Id确定Item
                var numberOfRegToUpdate = syncValues.Length > regNames.Count ? regNames.Count : syncValues.Length;
                for (int i = 0; i < numberOfRegToUpdate; i++)
                {
                    syncValues[i].ClientId = regNames[i].GetHashCode();
                }
                RefreshReg(syncValues);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 用于初次读取时的刷新记录
        /// </summary>
        /// <param name="values"></param>
        private void RefreshReg(OPCItemValue[] values)
        {
            // One timestamp is shared by every value in the batch.
            var lastUpdateTime = DateTime.Now;
            foreach (var item in values)
            {
                // The indexer throws if a ClientId was never registered; DataChanged values arrive
                // with the ClientIds set in CreateOpcGroupItem.
                var regName = _opcItemToRegNameMap[item.ClientId];
                if (ListenReg.TryGetValue(regName, out var reg))
                {
                    // A per-item error marks the register Fail and leaves its previous value in
                    // place.
                    if (item.Error == 0)
                    {
                        var type = item.Value.GetType();
                        var tempreg = new RegInfo(this, regName);
                        if (type == typeof(Int32))
                        {
                            tempreg.Comment.ViewType = RegViewType.Int32;
                            tempreg.Value = (Int32)item.Value;
                        }
                        else if (type == typeof(Int16))
                        {
                            tempreg.Comment.ViewType = RegViewType.Short;
                            tempreg.Short = (Int16)item.Value;
                        }
                        else if (type == typeof(UInt16))
                        {
                            tempreg.Comment.ViewType = RegViewType.UShort;
                            // Unsigned values are stored by bit pattern in the signed slot, e.g.
                            // UInt16 65535 becomes Int16 -1, with UShort telling viewers how to
                            // read it back.
                            tempreg.Short = BitConverter.ToInt16(BitConverter.GetBytes((UInt16)item.Value), 0);
                        }
                        else if (type == typeof(UInt32))
                        {
                            tempreg.Comment.ViewType = RegViewType.UInt32;
                            tempreg.Int32 = BitConverter.ToInt32(BitConverter.GetBytes((UInt32)item.Value), 0);
                        }
                        else if (type == typeof(Single))
                        {
                            tempreg.Comment.ViewType = RegViewType.Float;
                            // Copy carries the 32-bit slot, so the float's bit pattern goes there.
                            tempreg.Int32 = BitConverter.ToInt32(BitConverter.GetBytes((Single)item.Value), 0);
                        }
                        else if (type == typeof(Boolean))
                        {
                            tempreg.Comment.ViewType = RegViewType.Int32;
                            // Booleans are stored as Int32 1 or 0.
                            tempreg.Value = ((Boolean)item.Value) ? 1 : 0;
                        }
                        else if (type == typeof(Double))
                        {
                            tempreg.Comment.ViewType = RegViewType.Double;
                            // Copy carries the 64-bit slot, so the double's bit pattern goes there.
                            tempreg.Int64 = BitConverter.DoubleToInt64Bits((Double)item.Value);
                        }
                        else if (type == typeof(Int64))
                        {
                            tempreg.Comment.ViewType = RegViewType.Long;
                            tempreg.Int64 = (Int64)item.Value;
                        }
                        else if (type == typeof(UInt64))
                        {
                            tempreg.Comment.ViewType = RegViewType.ULong;
                            tempreg.Int64 = BitConverter.ToInt64(BitConverter.GetBytes((UInt64)item.Value), 0);
                        }
                        else if (type == typeof(String))
                        {
                            tempreg.Comment.ViewType = RegViewType.String;
                            tempreg.StringValue = (string)item.Value;
                        }
                        else
                        {
                            tempreg.Comment.ViewType = RegViewType.String;
                            // Any other type is stored as its formatted text.
                            tempreg.StringValue = string.Format("{0}", item.Value);
                        }

                        tempreg.LastUpdateTime = lastUpdateTime;
                        // The target's view type is set before Copy so the register takes on the
                        // type detected for this value.
                        reg.Comment.ViewType = tempreg.Comment.ViewType;
                        reg.Copy(tempreg);

                        if (reg.Comment.ViewType == RegViewType.String)
                        {
                            // String registers get their text assigned explicitly, alongside what
                            // Copy transfers.
                            reg.StringValue = tempreg.StringValue;
                        }
                    }
                    else
                    {
                        reg.State = RegState.Fail;
                    }
                }
            }
        }

        /// <summary>
        /// 监听一批寄存器
        /// </summary>
        /// <param name="regNames">需要监听的寄存器名字列表</param>
        /// <param name="pollRate">监听发送速率(发送速率取决于监听寄存器数量和发送速率)</param>
        public override void BeginListen(List<string> regNames, int pollRate = 500)
        {
            base.BeginListen(regNames, pollRate);
        }

        /// <summary>
        /// Item值发生变化时的时的监控事件处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OpcGroupDataChanged(object sender, DataChangeEventArgs e)
        {
            // Failed, null or empty notifications are ignored, so the registers keep their last
            // values.
            if (HRESULTS.Failed(e.Error) || e.Values == null || e.Values.Length == 0)
            {
                return;
            }
            RefreshReg(e.Values);
        }

        /// <summary>
        /// 根据寄存器名字获取其所属的OpcGroup
        /// </summary>
        /// <param name="regName"></param>
        /// <returns></returns>
        private OPCGroup GetOpcGroup(string regName)
        {
            if (string.IsNullOrEmpty(regName))
            {
                return null;
            }
            if (_regGroup.TryGetValue(regName, out var opcGroup))
            {
                return opcGroup;
            }
            return null;
        }

        /// <summary>
        /// 将寄存器名字与值构建成字典对象
        /// </summary>
        /// <param name="opcGroup"></param>
        /// <param name="regs"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        private IDictionary<int, object> GetWriteItemKeyValues(OPCGroup opcGroup, IList<string> regs, object[] values)
        {
            // Throws if the group was never recorded, e.g. when its item adding returned nothing;
            // WriteObject catches that.
            var items = _opcGroupItems[opcGroup];
            // The group's registers in the order its items were added (see AddOpcGroupItems).
            var groupRegs = _regGroup.Where(t => t.Value == opcGroup).Select(t => t.Key).ToList();
            var dict = new Dictionary<int, object>(regs.Count);
            foreach (var reg in regs)
            {
                // Example: the group holds X, A, B and regs is [A]; A gets value index 0 and group
                // position 1, so items[1].ServerId receives values[0]. A name repeated in regs
                // would make Add throw.
                var index = regs.IndexOf(reg);
                var val = values[index];
                dict.Add(items[groupRegs.IndexOf(reg)].ServerId, val);
            }
            return dict;
        }

        /// <summary>
        /// 验证结果集
        /// </summary>
        /// <param name="resultCodes"></param>
        /// <returns></returns>
        private bool ValidateItemErrors(params int[] resultCodes)
        {
            // Stops at the first failed code, so any single item failure gives false.
            foreach (int err in resultCodes)
            {
                if (HRESULTS.Failed(err))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 写入指定寄存器的数值
        /// </summary>
        /// <param name="regName"></param>
        /// <param name="params"></param>
        /// <returns></returns>
        public override ExecuteResult<bool> WriteReg(string regName, params int[] @params) => true;

        /// <summary>
        /// Only one register is written, so only objs[0] is used and any further values are
        /// ignored.
        /// </summary>
        public override ExecuteResult<bool> WriteObject(string regName, Encoding encoding, params object[] objs)
        {
            try
            {
                int[] errs = null;
                var opcGroup = GetOpcGroup(regName);
                if (opcGroup != null)
                {
                    var regNames = new List<string>() { regName };
                    var requestKeyVals = GetWriteItemKeyValues(opcGroup, regNames, objs);
                    // The write is synchronous and returns one result code per item.
                    errs = opcGroup.SyncWriteItems(requestKeyVals.Keys.ToArray(), requestKeyVals.Values.ToArray());
                }

                // An unknown register leaves errs null, which is reported as false, the same as an
                // empty result.
                if (errs == null || errs.Length == 0)
                {
                    return false;
                }
                return ValidateItemErrors(errs);
            }
            catch (Exception)
            {
                // Any exception, including lookup failures from GetWriteItemKeyValues, becomes
                // false.
                return false;
            }
        }
    }
}
