/*
 * Makes a device on a remote SCADA server look like a local BaseDevice by forwarding reads and
 * writes as RPC calls that carry the remote device ID. A local instance of T, built in the
 * constructor, supplies register definitions, areas and write encoding. OnBeforeScan adopts that
 * instance's ListenReg dictionary and points each register's Protocol at this proxy. OnScan first
 * asks the server for device status and fetches register values only when the remote change time
 * is newer than lastUpdateDate or the connect state differs. The DTO classes carry registers and
 * annotations across JSON.
 */
using Newtonsoft.Json;
using SCADA.Attr;
using SCADA.Comm;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace SCADA.Drive.Remote
{
    /// <summary>
    /// Device identity and connection status sent over RPC; RegInfoDto fills only DeviceID,
    /// TargetDevice, DeviceAddress and ConnectState.
    /// </summary>
    public class PropotcolDto
    {
        public string DeviceID { get; set; }
        public string DeviceDesc { get; set; }
        public string ProtoclType { get; set; }
        public string TargetDevice { get; set; }
        public int DeviceAddress { get; set; }
        public ConnectStates ConnectState { get; set; }
        public string CommWay { get; set; }
        public string CommParameter { get; set; }
        public RunState RunState { get; set; }
    }


    /// <summary>
    /// Null properties are left out of the JSON; when the JSON omits Scale and Offset,
    /// deserialization keeps their defaults of 1 and 0.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class RegAnnotationDto
    {
        [XmlAttribute("Scale")]
        [DisplayName("缩放")]
        public double? Scale { get; set; } = 1;
        [DisplayName("偏移")]
        [XmlAttribute("Offset")]
        public double? Offset { get; set; } = 0;

        [DisplayName("分组")]
        public string GroupName { get; set; }

        public string RegName { get; set; }
        [DisplayName("数据类型")]
        [XmlAttribute("ViewType")]
        public RegViewType ViewType { get; set; }

        [DisplayName("只读")]
        public bool IsReadOnly { get; set; }
        /// <summary>
        /// In JSON this property is named "Ann" and Variable below is named "Var"; XML attributes
        /// use the names given in XmlAttribute.
        /// </summary>
        [DisplayName("注释")]
        [JsonProperty("Ann")]
        public string Annotation { get; set; }
        [DisplayName("变量名称")]
        [JsonProperty("Var")]
        public string Variable { get; set; }
        [XmlAttribute("Unit")]
        [DisplayName("单位")]
        public string Unit { get; set; }

        [XmlAttribute("StringLength")]
        public int? StringLength { get; set; }


        [XmlAttribute("StringSquence")]
        [DisplayName("字符串顺序")]
        public StringSeq? StringSquence { get; set; }

        [DisplayName("字节顺序")]
        public int ByteSequence { get; set; }

        [XmlAttribute("StringEncoding")]
        [DisplayName("字符编码")]
        public StringEncoding? StringEncoding { get; set; }

        [XmlAttribute("OutputLog")]
        [DisplayName("输出日志")]
        public bool OutputLog { get; set; }

        [DisplayName("格式化")]
        public string StringFormat { get; set; }

        /// <summary>
        /// Copies every field of a RegAnnotation; Scale and Offset are read through .Value, so the
        /// source must have both set.
        /// </summary>
        public static implicit operator RegAnnotationDto(RegAnnotation annotation)
        {
            return new RegAnnotationDto
            {
                Scale = annotation.Scale.Value,
                Offset = annotation.Offset.Value,
                Annotation = annotation.Annotation,
                Unit = annotation.Unit,
                Variable = annotation.Variable,
                ViewType = annotation.ViewType,
                RegName = annotation.RegName,
                StringLength = annotation.StringLength,
                StringSquence = annotation.StringSquence,
                IsReadOnly = annotation.IsReadOnly,
                GroupName = annotation.GroupName,
                OutputLog = annotation.OutputLog,
                ByteSequence = annotation.ByteSequence,
                StringEncoding = annotation.StringEncoding,
                StringFormat = annotation.StringFormat,
            };
        }

        /// <summary>
        /// In the reverse conversion Scale and Offset pass through as nullable values, so a null in
        /// the DTO stays null.
        /// </summary>
        public static implicit operator RegAnnotation(RegAnnotationDto dto)
        {
            return new RegAnnotation
            {
                Scale = dto.Scale,
                Offset = dto.Offset,
                Annotation = dto.Annotation,
                Unit = dto.Unit,
                Variable = dto.Variable,
                ViewType = dto.ViewType,
                RegName = dto.RegName,
                StringLength = dto.StringLength,
                StringSquence = dto.StringSquence,
                IsReadOnly = dto.IsReadOnly,
                GroupName = dto.GroupName,
                OutputLog = dto.OutputLog,
                ByteSequence = dto.ByteSequence,
                StringEncoding = dto.StringEncoding,
                StringFormat = dto.StringFormat
            };
        }
    }

    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class RegInfoDto
    {
        /// <summary>
        /// Lets Newtonsoft.Json create an empty instance and fill it from the reply's properties.
        /// </summary>
        public RegInfoDto()
        {

        }

        public RegInfoDto(RegInfo reg)
        {
            this.RegName = reg.RegName;
            this.Value = reg.Value;
            this.Short = reg.Short;
            this.OldValue = reg.OldValue;
            this.Int32 = reg.Int32;
            this.Int64 = reg.Int64;
            this.LastUpdateTime = reg.LastUpdateTime;
            this.Address = reg.Address;
            this.AreaName = reg.AreaName;
            this.Comment = reg.Comment;
            this.Reading = reg.Reading;
            this.ReadingWithoutUnit = reg.ReadingWithoutUnit;
            this.State = reg.State;
            // Only four fields of the owning device are copied, not the device object itself.
            this.Protocol = new PropotcolDto
            {
                DeviceID = reg.Protocol.DeviceID,
                TargetDevice = reg.Protocol.TargetDevice,
                DeviceAddress = reg.Protocol.DeviceAddress,
                ConnectState = reg.Protocol.ConnectState
            };
        }

        public string AreaName { get; set; }

        public int Address { get; set; }

        public int? Value { get; set; }

        public int? OldValue { get; set; }

        public string RegName { get; set; }

        public int Int32 { get; set; }

        public float Float { get; set; }
        public long Int64 { get; set; }
        public double Double { get; set; }

        public DateTime LastUpdateTime { get; set; }
        public DateTime LastValueChangeTime { get; set; }

        public RegState State { get; set; }
        public PropotcolDto Protocol { get; set; }
        public string Reading { get; set; }
        public string ReadingWithoutUnit { get; set; }
        public RegAnnotation Comment { get; set; }

        public short Short { get; set; }
        public string StringValue { get; set; }



        /// <summary>
        /// 得到本地的寄存器
        /// </summary>
        /// <returns></returns>
        public RegInfo ToRegInfo()
        {
            // Protocol, State, StringValue and the reading strings are not set here; ReadNReg
            // assigns Protocol afterwards.
            return new RegInfo
            {
                RegName = RegName,
                Short = Short,
                Value = Value,
                Int32 = Int32,
                Int64 = Int64,
                Address = Address,
                Comment = Comment,
                AreaName = AreaName,
                LastUpdateTime = LastUpdateTime,
                LastValueChangeTime = LastValueChangeTime
            };
        }

    }


    /// <summary>
    /// T must have a constructor that accepts a null first argument and the string "0", which the
    /// string-ID constructor calls through Activator.
    /// </summary>
    [DisplayName("远程设备")]
    [Description("此协议支持SCADA远程设备")]
    [DefaultCommWay(typeof(TcpComm), Port = 7880)]
    public class RpcRemoteDevice<T> : BaseDevice where T : BaseDevice
    {
        /// <summary>
        /// Cache of the ListenReg entries whose key equals their RegName, built on first use by
        /// SubListenReg and not rebuilt in this class.
        /// </summary>
        List<RegInfo> _subListenReg;

        BaseRpcComm RpcComm { get; }

        /// <summary>
        /// Remote LastValueChangeTime at the last fetch that got a reply; MinValue means nothing
        /// has been fetched since start or the last disconnect.
        /// </summary>
        DateTime lastUpdateDate = DateTime.MinValue;

        private RpcRemoteDevice() : base()
        { }

        /// <summary>
        /// 指定设备的ID
        /// </summary>
        public string DeviceAddress { get; private set; }

        /// <summary>
        /// 模拟设备，为了支持设备操作
        /// </summary>
        public T RealDevice { get; set; }


        public RpcRemoteDevice(IComm commWay, string deviceID)
        {
            this.Comm = commWay;
            // Only a BaseRpcComm sets RealDevice, RpcComm and DeviceAddress; with any other IComm
            // they stay null.
            if (commWay is BaseRpcComm _RPCClient)
            {
                // T is given no comm of its own; reads and writes in this class go through RpcComm
                // instead.
                RealDevice = (T)Activator.CreateInstance(typeof(T), new object[] { null, "0" });
                this.RpcComm = _RPCClient;
                DeviceAddress = deviceID;
                RpcComm.ConnectStateChanged += RpcComm_ConnectStateChanged;
            }
        }

        /// <summary>
        /// Resetting lastUpdateDate makes the next scan with a Connected remote see a newer change
        /// time and fetch again from MinValue.
        /// </summary>
        private void RpcComm_ConnectStateChanged(object sender, ConnectStateChangedEventArgs e)
        {
            //重新刷新所有寄存器
            if (e.ConnectState == ConnectStates.UnConnected)
                lastUpdateDate = DateTime.MinValue;
        }

        public RpcRemoteDevice(IComm commWay, int deviceAdderss)
        {
        }

        public bool IsCommunicationEstablished { get; set; }

        RemoteDeviceInfo GetDeviceInfo()
        {
            // The reply may be null, and OnScan treats null as disconnected.
            return RpcComm.RpcCall<RemoteDeviceInfo>("GetDeviceInfo", new object[] { DeviceAddress }, 3000);
        }


        Dictionary<string, RegInfoDto> GetListenReg()
        {
            // Sends lastUpdateDate with the ID; the reply is keyed by register name and matched
            // against SubListenReg in OnScan.
            return this.RpcComm.RpcCall<Dictionary<string, RegInfoDto>>("GetNewListenRegValue", new object[] { DeviceAddress, lastUpdateDate }, 3000);
        }

        public override bool OnBeforeScan(List<string> regNames)
        {
            // RealDevice builds the register list first; the proxy then shares that same
            // dictionary and sets each register's Protocol to itself.
            RealDevice?.OnBeforeScan(regNames);
            ListenReg = RealDevice.ListenReg;
            foreach (var item in ListenReg)
            {
                item.Value.Protocol = this;
            }
            this.RegReadingRegister();
            return base.OnBeforeScan(regNames);
        }

        List<RegInfo> SubListenReg
        {
            get
            {
                if (_subListenReg == null)
                {
                    // Only entries keyed by their own RegName are kept; an entry stored under any
                    // other key is skipped.
                    _subListenReg = ListenReg.Where(t => t.Key == t.Value.RegName).Select(t => t.Value).ToList();
                }
                return _subListenReg;
            }
        }

        protected override bool OnScan()
        {
            // A comm that is not Good marks every register Bad but leaves ConnectState as it was.
            if (this.Comm.State == CommWayState.Good)
            {
                var deviceInfo = GetDeviceInfo();
                if (deviceInfo != null && deviceInfo.ConnectState == ConnectStates.Connected)
                {
                    // Example: if lastUpdateDate is t and the server reports t+5s, values are
                    // fetched; if it still reports t and the state matches, the else branch only
                    // refreshes timestamps.
                    if (deviceInfo.LastValueChangeTime > lastUpdateDate || this.ConnectState != deviceInfo.ConnectState)
                    {
                        this.ConnectState = deviceInfo.ConnectState;
                        foreach (var item in SubListenReg)
                        {
                            // States are first set from the connect state, then overwritten per
                            // register from the reply below.
                            item.State = (RegState)deviceInfo.ConnectState;
                        }
                        var regs = GetListenReg();
                        if (regs != null)
                        {
                            foreach (var item in SubListenReg)
                            {
                                if (regs.TryGetValue(item.RegName, out RegInfoDto reg))
                                {
                                    item.Value = reg.Value;
                                    item.Short = reg.Short;
                                    item.Int32 = reg.Int32;
                                    item.Int64 = reg.Int64;
                                    item.StringValue = reg.StringValue;
                                    // LastUpdateTime is the local receive time, while
                                    // LastValueChangeTime comes from the server.
                                    item.LastUpdateTime = DateTime.Now;
                                    item.State = reg.State;
                                    item.LastValueChangeTime = reg.LastValueChangeTime;
                                }
                                else
                                {
                                    // After the first fetch, a register missing from the reply
                                    // keeps its previous value and state.
                                    if (lastUpdateDate == DateTime.MinValue)//刚刚还没有读过，可能远端还没加载
                                    {
                                        item.State = RegState.Bad;
                                    }
                                }
                            }
                            // lastUpdateDate advances only when a reply arrived; a null reply
                            // leaves it unchanged, so the fetch is tried again next scan.
                            lastUpdateDate = deviceInfo.LastValueChangeTime;
                        }

                    }
                    else
                    {
                        // Nothing changed remotely, so only Good registers get a fresh
                        // LastUpdateTime.
                        foreach (var reg in ListenReg)
                        {
                            if (reg.Value.State == RegState.Good)
                            {
                                reg.Value.LastUpdateTime = DateTime.Now;
                            }
                        }
                    }

                    // The heartbeat bit is set over RPC on each Connected scan; a failed set adds
                    // to ReadNGCnt but the scan still returns true.
                    if (!String.IsNullOrEmpty(this.HeartHeatRegName))
                    {
                        if ((bool)SetBit(this.HeartHeatRegName))
                        {
                        }
                        else
                        {
                            this.ReadNGCnt++;
                        }
                    }
                    return true;
                }
                else
                {
                    // This resets the base LastValueChangeTime, not lastUpdateDate; setting
                    // UnConnected makes the next Connected reply differ from ConnectState, which
                    // forces a fetch.
                    this.LastValueChangeTime = DateTime.MinValue;
                    this.ConnectState = ConnectStates.UnConnected;

                    foreach (var item in ListenReg)
                    {
                        item.Value.State = RegState.Bad;
                    }
                    return false;
                }
            }
            else
            {
                foreach (var item in ListenReg)
                {
                    item.Value.State = RegState.Bad;
                }
            }
            return false;
        }

        void RPCClient_RegValueChanged(object sender, RegValueChangedEventArgs e)
        {
            // Expects the sender to be a RegInfoDto; any other sender makes the cast throw
            // InvalidCastException.
            RegInfoDto reg = (RegInfoDto)sender;
            this.OnRegValueChanged(reg.ToRegInfo(), e);
        }

        public override Dictionary<string, RegInfo> ReadNReg(string regName, int length = 1)
        {
            // The server's method is ReadNRegByCount(deviceId, regName, dataLen). A null reply throws
            // in ToDictionary.
            var result = this.RpcComm.RpcCall<Dictionary<string, RegInfoDto>>("ReadNRegByCount", new object[] { DeviceAddress, regName, length }, 3000).ToDictionary(t => t.Key, t => t.Value.ToRegInfo());
            // Results get this proxy as Protocol because ToRegInfo leaves it unset.
            foreach (var item in result)
            {
                item.Value.Protocol = this;
            }
            return result;
        }

        public override ExecuteResult<bool> ResetBit(string regName)
        {
            return this.RpcComm.RpcCall<ExecuteResult<bool>>("ResetBit", new object[] { DeviceAddress, regName }, 3000);
        }

        public override ExecuteResult<bool> SetBit(string regName)
        {
            return this.RpcComm.RpcCall<ExecuteResult<bool>>("SetBit", new object[] { DeviceAddress, regName }, 3000);
        }

        public override ExecuteResult<bool> WriteReg(string regName, params int[] @params)
        {
            // The values are sent as one array argument after the ID and register name.
            return this.RpcComm.RpcCall<ExecuteResult<bool>>("WriteReg", new object[] { DeviceAddress, regName, @params }, 3000);
        }

        public override ExecuteResult<bool> WriteObject(string regName, Encoding encoding, params object[] objs)
        {

            // Register lookup and encoding use the local RealDevice; only the resulting ints go
            // over RPC through WriteReg.
            var regItems = this.RealDevice.GetRegisters(regName);
            if (regItems.Count > 0)
            {
                var firstItem = regItems.FirstOrDefault();
                // Only the first register found is checked and encoded; a bit area throws instead
                // of returning a failed result.
                if (firstItem.Value.RegArea.AddressWidth == AddressWidth.AddressLayoutBit)
                {
                    throw new Exception($"{regName} 是位寄存器不支持字符串写入");
                }
                var item = regItems.FirstOrDefault();
                var write_ints = this.RealDevice.GetWriteByte(item.Value, encoding, objs);

                return this.WriteReg(regName, write_ints.ToArray());
            }
            // No register matched the name, so nothing is sent.
            return new ExecuteResult<bool>() { IsSucceed = false, ErrorMessage = $"{regName} 寄存器地址格式不正确" };
        }

        public override bool WriteMulReg(Dictionary<string, string> values, Encoding encoding = null)
        {
            // The cast to bool relies on a conversion that ExecuteResult defines; a null reply
            // would fail here. The server's WriteMulReg takes (deviceId, values); the encoding is not sent.
            return (bool)this.RpcComm.RpcCall<ExecuteResult<bool>>("WriteMulReg", new object[] { DeviceAddress, values }, 3000);
        }


        public override void Dispose()
        {
            base.Dispose();
        }



        public override Dictionary<string, RegInfo> GetRegisters(string regNameRanges)
        {


            // Lookups are answered locally from RealDevice without an RPC; a null result is
            // returned as it is.
            var regs = this.RealDevice.GetRegisters(regNameRanges);
            if (regs != null)
            {
                foreach (var item in regs)
                {
                    item.Value.Protocol = this;
                }
            }
            return regs;
        }


        /// <summary>
        /// 重新设置寄存器注释
        /// </summary>
        public override void SetRegAnnotation(IEnumerable<RegAnnotation> regAnnotations)
        {
            // Without a RealDevice this does nothing, and GetRegArea below returns null.
            this.RealDevice?.SetRegAnnotation(regAnnotations);
        }

        public override RegArea GetRegArea(string regName)
        {
            return this.RealDevice?.GetRegArea(regName);
        }
    }

    /// <summary>
    /// Reply of GetDeviceInfo; OnScan reads only ConnectState and LastValueChangeTime.
    /// </summary>
    class RemoteDeviceInfo
    {
        public string Device { get; set; }
        public ConnectStates ConnectState { get; set; }
        public string CommInfo { get; set; }
        public DateTime LastValueChangeTime { get; set; }
    }
}
