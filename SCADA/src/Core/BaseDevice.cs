using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using log4net;
using SCADA.Comm;
using SCADA.Drive;

namespace SCADA
{
    /// <summary>
    /// 所有设备的基类:监听寄存器、扫描线程、系统寄存器、连接状态和读写入口
    /// </summary>
    public abstract class BaseDevice : BaseNotifyPropertyChanged, IDisposable
    {
        protected BaseDevice()
        {
            Log = LogManager.GetLogger(GetType());
            foreach (var item in RegAnnotationHelper.GetSystemRegAnnotation())
            {
                SystemReg[item.Key] = new RegInfo() { Protocol = this, RegName = item.Key, RegKind = RegKind.System, Comment = item.Value };
            }
        }

        #region 属性

        IComm _comm;

        /// <summary>
        /// 通信链路
        /// </summary>
        public IComm Comm
        {
            get => _comm;
            set
            {
                if (value != _comm)
                {
                    if (_comm != null)
                        _comm.ConnectStateChanged -= Comm_ConnectStateChanged;
                    _comm = value;
                    if (_comm != null)
                    {
                        if (_comm.Owner == null)
                            _comm.Owner = this;
                        _comm.ConnectStateChanged += Comm_ConnectStateChanged;
                    }
                    OnPropertyChanged(nameof(Comm));
                }
            }
        }

        /// <summary>
        /// 链路断开后设备需重新建立连接(握手)
        /// </summary>
        private void Comm_ConnectStateChanged(object sender, ConnectStateChangedEventArgs e)
        {
            if (e.ConnectState != ConnectStates.Connected && ConnectState == ConnectStates.Connected)
            {
                ConnectState = ConnectStates.UnConnected;
            }
        }

        int _deviceAddress;

        /// <summary>
        /// 站号
        /// </summary>
        public int DeviceAddress
        {
            get => _deviceAddress;
            set
            {
                _deviceAddress = value;
                SetSystemReg("Sys_DeviceAddress", value.ToString());
            }
        }

        string _deviceID;

        public string DeviceID
        {
            get => _deviceID;
            set
            {
                _deviceID = value;
                SetSystemReg("Sys_DeviceId", value);
            }
        }

        /// <summary>
        /// 设备分组
        /// </summary>
        public string DeviceGroup { get; set; }

        /// <summary>
        /// 目标设备描述
        /// </summary>
        public string TargetDevice { get; set; }

        /// <summary>
        /// 协议说明
        /// </summary>
        public virtual string ProtocolDesc => TargetDevice;

        public ILog Log { get; set; }

        /// <summary>
        /// 模拟模式,不真正访问设备
        /// </summary>
        public bool Simulated { get; set; }

        ConnectStates _connectState;

        public virtual ConnectStates ConnectState
        {
            get => _connectState;
            set
            {
                if (value != _connectState)
                {
                    var oldState = _connectState;
                    _connectState = value;
                    SetSystemReg("Sys_ConnectState", (int)value);
                    OnPropertyChanged(nameof(ConnectState));
                    ConnectStateChanged?.Invoke(this, new ConnectStateChangedEventArgs { ConnectState = value, OldState = oldState });
                }
            }
        }

        /// <summary>
        /// 监听的寄存器,键为寄存器名称或变量名
        /// </summary>
        public Dictionary<string, RegInfo> ListenReg { get; set; } = new Dictionary<string, RegInfo>();

        /// <summary>
        /// 内存寄存器(虚拟寄存器、常驻内存变量、常量),键为变量名
        /// </summary>
        public Dictionary<string, RegInfo> MemonryReg { get; } = new Dictionary<string, RegInfo>();

        /// <summary>
        /// 系统寄存器(Sys_*)
        /// </summary>
        public Dictionary<string, RegInfo> SystemReg { get; } = new Dictionary<string, RegInfo>();

        /// <summary>
        /// 寄存器注释,键为寄存器名称
        /// </summary>
        public Dictionary<string, RegAnnotation> RegAnnotations { get; set; } = new Dictionary<string, RegAnnotation>();

        /// <summary>
        /// 寄存器注释,键为变量名
        /// </summary>
        public Dictionary<string, RegAnnotation> VariableInfos { get; set; } = new Dictionary<string, RegAnnotation>();

        public List<RegArea> RegAreas { get; set; } = new List<RegArea>();

        /// <summary>
        /// 心跳寄存器
        /// </summary>
        public string HeartHeatRegName { get; set; }

        /// <summary>
        /// 是否正在扫描
        /// </summary>
        public bool IsBeginScan { get; protected set; }

        public RunState RunState => IsBeginScan ? RunState.Running : RunState.Stop;

        /// <summary>
        /// 连续读取失败次数
        /// </summary>
        public int ReadNGCnt { get; set; }

        /// <summary>
        /// 连续失败达到该次数后判为断开
        /// </summary>
        public int ReadNGCntOut { get; set; }

        /// <summary>
        /// 成功读取次数
        /// </summary>
        public long ReadCount { get; set; }

        int _pollRate = 500;

        /// <summary>
        /// 扫描周期(ms)
        /// </summary>
        public int PollRate
        {
            get => _pollRate;
            set
            {
                if (value != _pollRate)
                {
                    _pollRate = value;
                    OnPropertyChanged(nameof(PollRate));
                }
            }
        }

        int _scanPeriod;

        /// <summary>
        /// 最近一次扫描耗时(ms)
        /// </summary>
        public int ScanPeriod
        {
            get => _scanPeriod;
            protected set
            {
                if (value != _scanPeriod)
                {
                    _scanPeriod = value;
                    OnPropertyChanged(nameof(ScanPeriod));
                }
            }
        }

        public CodeType CodeType { get; set; }

        /// <summary>
        /// 命令缓存
        /// </summary>
        public Dictionary<string, BaseCmd> CmdBuffer { get; } = new Dictionary<string, BaseCmd>();

        /// <summary>
        /// 起始寄存器+长度 到 寄存器范围名称的缓存
        /// </summary>
        public ConcurrentDictionary<string, string> RegLenRegRangeName { get; } = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// 最近一次寄存器值变化时间
        /// </summary>
        public DateTime LastValueChangeTime { get; set; }

        /// <summary>
        /// 按名称取监听寄存器或系统寄存器,不存在时为null
        /// </summary>
        public RegInfo this[string regName]
        {
            get
            {
                if (regName == null)
                    return null;
                if (ListenReg.TryGetValue(regName, out RegInfo reg))
                    return reg;
                if (SystemReg.TryGetValue(regName, out reg))
                    return reg;
                if (MemonryReg.TryGetValue(regName, out reg))
                    return reg;
                return null;
            }
        }

        #endregion

        #region 事件

        public event EventHandler<ConnectStateChangedEventArgs> ConnectStateChanged;

        /// <summary>
        /// 一次扫描完成
        /// </summary>
        public event EventHandler ScanCompleted;

        /// <summary>
        /// 寄存器原始值变化,sender 为寄存器
        /// </summary>
        public event EventHandler<RegValueChangedEventArgs> RegValueChanged;

        /// <summary>
        /// 寄存器显示值变化,sender 为寄存器
        /// </summary>
        public event EventHandler<RegReadValueChangedEventArgs> RegReadValueChanged;

        public event EventHandler<AlarmTriggedEventArgs> AlarmTriggered;

        public event EventHandler<AlarmTriggedEventArgs> AlarmReset;

        #endregion

        #region 报警

        readonly List<Alarm> _alarms = new List<Alarm>();

        /// <summary>
        /// 当前未恢复的报警
        /// </summary>
        public List<Alarm> GetAlarms()
        {
            lock (_alarms)
            {
                return _alarms.ToList();
            }
        }

        public bool IsAlarmed
        {
            get
            {
                lock (_alarms)
                {
                    return _alarms.Count > 0;
                }
            }
        }

        /// <summary>
        /// 触发报警
        /// </summary>
        public virtual void OnAlarmTriggered(Alarm alarm)
        {
            lock (_alarms)
            {
                _alarms.Add(alarm);
            }
            OnPropertyChanged(nameof(IsAlarmed));
            AlarmTriggered?.Invoke(this, new AlarmTriggedEventArgs { Alarm = alarm });
        }

        /// <summary>
        /// 恢复报警
        /// </summary>
        public virtual void OnAlarmReset(Alarm alarm)
        {
            lock (_alarms)
            {
                if (!_alarms.Remove(alarm))
                    return;
            }
            alarm.RecoverTime = DateTime.Now;
            OnPropertyChanged(nameof(IsAlarmed));
            AlarmReset?.Invoke(this, new AlarmTriggedEventArgs { Alarm = alarm });
        }

        #endregion

        #region 监听与扫描

        readonly object _scanLock = new object();
        readonly AutoResetEvent _scanWait = new AutoResetEvent(false);
        Thread _scanThread;
        long _totalScanCount;
        long _successScanCount;

        protected bool IsDisposed { get; private set; }

        public virtual void BeginListen(string regNames, int pollRate = 500)
        {
            BeginListen(RegGroupSplit(regNames).ToList(), pollRate);
        }

        /// <summary>
        /// 设置监听寄存器并启动扫描线程;已在扫描时只更新监听集合
        /// </summary>
        public virtual void BeginListen(List<string> regNames, int pollRate = 500)
        {
            PollRate = pollRate;
            lock (_scanLock)
            {
                OnBeforeScan(regNames);
                RegReadingRegister();
            }
            if (!IsBeginScan)
            {
                IsBeginScan = true;
                SetSystemReg("Sys_StartTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                _scanThread = new Thread(ScanLoop) { IsBackground = true, Name = $"{GetType().Name}_{DeviceID}_Scan" };
                _scanThread.Start();
                OnPropertyChanged(nameof(RunState));
            }
        }

        /// <summary>
        /// 停止扫描
        /// </summary>
        public virtual void StopListen()
        {
            IsBeginScan = false;
            _scanWait.Set();
            OnPropertyChanged(nameof(RunState));
        }

        /// <summary>
        /// 修改扫描周期,立即生效
        /// </summary>
        public void UpdatePollRate(int pollRate)
        {
            PollRate = pollRate;
            _scanWait.Set();
        }

        private void ScanLoop()
        {
            while (IsBeginScan && !IsDisposed)
            {
                var watch = Stopwatch.StartNew();
                var now = DateTime.Now;
                bool success = false;
                lock (_scanLock)
                {
                    try
                    {
                        success = OnScan();
                    }
                    catch (Exception ex)
                    {
                        Log?.Error($"{DeviceID} 扫描时发生错误", ex);
                    }
                }
                watch.Stop();
                if (!IsBeginScan || IsDisposed)
                    break;
                ScanPeriod = (int)watch.ElapsedMilliseconds;
                _totalScanCount++;
                if (success)
                {
                    _successScanCount++;
                    ConnectState = ConnectStates.Connected;
                    SetSystemReg("Sys_LastScanSuccessTime", now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                }
                else if (ReadNGCntOut > 0 && ReadNGCnt >= ReadNGCntOut)
                {
                    ConnectState = ConnectStates.UnConnected;
                }
                UpdateSystemRegs(now);
                OnScanCompleted();
                int wait = PollRate - ScanPeriod;
                if (wait > 0)
                {
                    _scanWait.WaitOne(wait);
                }
            }
        }

        private void UpdateSystemRegs(DateTime now)
        {
            SetSystemReg("Sys_LastScanTime", now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            SetSystemReg("Sys_ScanPeriod", ScanPeriod);
            SetSystemReg("Sys_TotalScanCount", _totalScanCount);
            SetSystemReg("Sys_SuccessScanCount", _successScanCount);
            SetSystemReg("Sys_100msPlus", (int)(now.TimeOfDay.TotalMilliseconds / 100) % 2);
            SetSystemReg("Sys_1sPlus", (int)now.TimeOfDay.TotalSeconds % 2);
            SetSystemReg("Sys_1minPlus", (int)now.TimeOfDay.TotalMinutes % 2);
        }

        /// <summary>
        /// 写系统寄存器:字符串写 StringValue,long 写 Int64,其它写 Value
        /// </summary>
        protected void SetSystemReg(string regName, object value)
        {
            if (!SystemReg.TryGetValue(regName, out RegInfo reg))
                return;
            reg.LastUpdateTime = DateTime.Now;
            if (value is string str)
            {
                reg.StringValue = str;
            }
            else if (value is long l)
            {
                reg.Int64 = l;
                reg.Value = (int)l;
            }
            else
            {
                reg.Value = Convert.ToInt32(value);
            }
        }

        protected virtual void OnScanCompleted()
        {
            ScanCompleted?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// 扫描前准备监听寄存器,基类把名称展开后加入监听集合
        /// </summary>
        public virtual bool OnBeforeScan(List<string> regNames)
        {
            foreach (var item in regNames)
            {
                foreach (var reg in GetRegisters(item))
                {
                    AddVarToListenReg(reg.Key, reg.Value);
                }
            }
            return true;
        }

        /// <summary>
        /// 一次扫描,成功返回true; 不轮询的设备(数据由设备主动上报)只报告链路是否连通
        /// </summary>
        protected virtual bool OnScan()
        {
            return Comm?.ConnectState == ConnectStates.Connected;
        }

        /// <summary>
        /// 把监听寄存器的值变化转发到设备事件
        /// </summary>
        public void RegReadingRegister()
        {
            foreach (var reg in ListenReg.Values.Distinct())
            {
                reg.RegValueChanged -= Reg_RegValueChanged;
                reg.RegValueChanged += Reg_RegValueChanged;
                reg.RegReadValueChanged -= OnRegReadValueChanged;
                reg.RegReadValueChanged += OnRegReadValueChanged;
            }
        }

        private void Reg_RegValueChanged(object sender, RegValueChangedEventArgs e)
        {
            OnRegValueChanged(sender as RegInfo, e);
        }

        public void OnRegValueChanged(RegInfo reg, RegValueChangedEventArgs e)
        {
            LastValueChangeTime = DateTime.Now;
            RegValueChanged?.Invoke(reg, e);
        }

        protected virtual void OnRegReadValueChanged(object sender, RegReadValueChangedEventArgs e)
        {
            LastValueChangeTime = DateTime.Now;
            RegReadValueChanged?.Invoke(sender, e);
        }

        public void AddVarToListenReg(string key, RegInfo reg)
        {
            ListenReg[key] = reg;
        }

        public void RemoveListenReg(string key)
        {
            if (ListenReg.TryGetValue(key, out RegInfo reg))
            {
                ListenReg.Remove(key);
                if (!ListenReg.Values.Contains(reg))
                {
                    reg.RegValueChanged -= Reg_RegValueChanged;
                    reg.RegReadValueChanged -= OnRegReadValueChanged;
                }
            }
        }

        #endregion

        #region 寄存器解析

        /// <summary>
        /// 注释表:按寄存器名称和变量名索引
        /// </summary>
        public virtual void SetRegAnnotation(IEnumerable<RegAnnotation> regAnnotations)
        {
            foreach (var item in regAnnotations)
            {
                if (!string.IsNullOrEmpty(item.RegName))
                    RegAnnotations[item.RegName] = item;
                if (!string.IsNullOrEmpty(item.Variable))
                    VariableInfos[item.Variable] = item;
            }
        }

        public string AreaParse(string regName)
        {
            return regName.AreaParse();
        }

        /// <summary>
        /// 按逗号、分号或换行拆分寄存器组
        /// </summary>
        public IEnumerable<string> RegGroupSplit(string regNames)
        {
            if (string.IsNullOrEmpty(regNames))
                return new List<string>();
            return regNames.Split(new[] { ',', ';', '\r', '\n', '，', '；' }, StringSplitOptions.RemoveEmptyEntries).Select(t => t.Trim()).Where(t => t.Length > 0);
        }

        public string RegNameFormat(RegArea regArea, int address)
        {
            return TagExtersion.IntToAddr(address, regArea);
        }

        /// <summary>
        /// 按区域名取区域
        /// </summary>
        public virtual RegArea GetRegArea(string regName)
        {
            if (VariableInfos.TryGetValue(regName, out RegAnnotation ann))
                regName = ann.RegName;
            var areaName = regName.AreaParse();
            var area = RegAreas.FirstOrDefault(t => t.AreaName == areaName) ?? RegAreas.FirstOrDefault(t => t.AreaName == regName);
            if (area == null)
                throw new NullReferenceException(string.Format("{0}  {1}:{2} 指定的区域不存在,请检查设备的监听范围", GetType(), areaName, regName));
            return area;
        }

        /// <summary>
        /// 展开寄存器组(逗号分隔的名称或范围)为寄存器
        /// </summary>
        public virtual Dictionary<string, RegInfo> GetRegisters(string regNameRange)
        {
            var regs = new Dictionary<string, RegInfo>();
            foreach (var item in RegGroupSplit(regNameRange))
            {
                var name = item;
                if (VariableInfos.TryGetValue(name, out RegAnnotation ann) && !string.IsNullOrEmpty(ann.RegName))
                    name = ann.RegName;
                foreach (var reg in GetRegistersByRangeName(name))
                {
                    regs[reg.Key] = reg.Value;
                }
            }
            return regs;
        }

        /// <summary>
        /// 展开一个寄存器范围,如 D100~D110;位区域的父寄存器按父区域的数据宽度计算
        /// </summary>
        internal virtual Dictionary<string, RegInfo> GetRegistersByRangeName(string regNameRange)
        {
            var regs = new Dictionary<string, RegInfo>();
            if (string.IsNullOrEmpty(regNameRange))
                return regs;
            var area = GetRegArea(regNameRange.AreaParse());
            var range = regNameRange.RangeParse(area.AddressType);
            var parentArea = area.ParentRegArea;
            for (int addr = range.Min; addr <= range.Max; addr++)
            {
                var regName = RegNameFormat(area, addr);
                var reg = new RegInfo(this, regName, area, addr);
                if (parentArea != area)
                {
                    int parentAddr = addr;
                    if (area.RegDataType == RegDataType.Bit && parentArea.RegDataType != RegDataType.Bit)
                        parentAddr = addr / (int)parentArea.RegDataType;
                    reg.ParentReg = new RegInfo(this, RegNameFormat(parentArea, parentAddr), parentArea, parentAddr);
                }
                regs[regName] = reg;
            }
            return regs;
        }

        /// <summary>
        /// 读取一个寄存器的值
        /// </summary>
        public ExecuteResult<int?> ReadReg(string regName)
        {
            var result = ReadNReg(regName, 1);
            var reg = result?.Values.FirstOrDefault();
            if (reg == null)
            {
                return new ExecuteResult<int?>() { IsSucceed = false, ErrorMessage = regName + " 读取失败" };
            }
            return new ExecuteResult<int?>(reg.Value);
        }

        /// <summary>
        /// 从 regName 开始读取 length 个寄存器;基类返回监听集合中的值
        /// </summary>
        public virtual Dictionary<string, RegInfo> ReadNReg(string regName, int length = 1)
        {
            var area = GetRegArea(regName.AreaParse());
            var start = regName.AddrParse(area.AddressType);
            var regs = new Dictionary<string, RegInfo>();
            for (int i = 0; i < length; i++)
            {
                var name = RegNameFormat(area, start + i);
                if (ListenReg.TryGetValue(name, out RegInfo reg))
                    regs[name] = reg;
            }
            return regs;
        }

        public virtual Dictionary<string, RegInfo> ReadMulReg(params string[] regNames)
        {
            var regs = new Dictionary<string, RegInfo>();
            foreach (var item in regNames)
            {
                foreach (var name in GetRegisters(item).Keys)
                {
                    if (ListenReg.TryGetValue(name, out RegInfo reg))
                        regs[name] = reg;
                }
            }
            return regs;
        }

        /// <summary>
        /// 把寄存器分组为读取包;基类每个寄存器一包
        /// </summary>
        protected virtual List<ListenPackage> GetRegsRange(Dictionary<string, RegInfo> regs)
        {
            return regs.Values.Select(t => new ListenPackage()
            {
                StartReg = t.RegName,
                RegArea = t.RegArea,
                ReadLength = 1,
                Regs = new List<RegInfo> { t },
                ChildRegs = new List<RegInfo>()
            }).ToList();
        }

        #endregion

        #region 写入

        /// <summary>
        /// 写寄存器,基类不支持写入
        /// </summary>
        public virtual ExecuteResult<bool> WriteReg(string regName, params int[] @params)
        {
            return new ExecuteResult<bool>() { IsSucceed = false, ErrorMessage = $"{GetType().Name} 不支持写入" };
        }

        /// <summary>
        /// 对象按寄存器格式转换后写入
        /// </summary>
        public virtual ExecuteResult<bool> WriteObject(string regName, Encoding encoding, params object[] objs)
        {
            var reg = this[regName] ?? GetRegisters(regName).Values.FirstOrDefault();
            if (reg == null)
            {
                return new ExecuteResult<bool>() { IsSucceed = false, ErrorMessage = regName + " 寄存器地址格式不正确" };
            }
            return WriteReg(reg.RegName, GetWriteByte(reg, encoding, objs).ToArray());
        }

        /// <summary>
        /// 按文本写入多个寄存器,全部成功返回true
        /// </summary>
        public virtual bool WriteMulReg(Dictionary<string, string> values, Encoding encoding = null)
        {
            bool result = true;
            foreach (var item in values)
            {
                var reg = this[item.Key] ?? GetRegisters(item.Key).Values.FirstOrDefault();
                if (reg == null)
                {
                    result = false;
                    continue;
                }
                var objs = GetWriteByte(reg, encoding, item.Value);
                if (!WriteObject(reg.RegName, encoding, objs.ToArray()))
                    result = false;
            }
            return result;
        }

        public virtual bool WriteMulReg(Dictionary<string, object[]> values, Encoding encoding = null)
        {
            bool result = true;
            foreach (var item in values)
            {
                if (!WriteObject(item.Key, encoding, item.Value))
                    result = false;
            }
            return result;
        }

        protected virtual ExecuteResult<bool> WriteBit(string regName, bool value)
        {
            return WriteReg(regName, value ? 1 : 0);
        }

        public virtual ExecuteResult<bool> SetBit(string regName)
        {
            return WriteBit(regName, true);
        }

        public virtual ExecuteResult<bool> ResetBit(string regName)
        {
            return WriteBit(regName, false);
        }

        /// <summary>
        /// 文本转为写入对象;基类把数字文本转为整数
        /// </summary>
        public virtual List<object> GetWriteByte(RegInfo reg, Encoding encoding, string writeStr)
        {
            if (double.TryParse(writeStr, out double value))
                return new List<object> { (int)Math.Round(value) };
            return new List<object> { writeStr };
        }

        /// <summary>
        /// 对象转为每个寄存器一个整数;基类把字符串按字节展开
        /// </summary>
        public virtual List<int> GetWriteByte(RegInfo firstReg, Encoding encoding, object[] objs)
        {
            var rtn = new List<int>();
            foreach (var obj in objs)
            {
                if (obj is string str)
                    rtn.AddRange((encoding ?? Encoding.UTF8).GetBytes(str).Select(t => (int)t));
                else if (obj is bool b)
                    rtn.Add(b ? 1 : 0);
                else
                    rtn.Add(Convert.ToInt32(obj));
            }
            return rtn;
        }

        #endregion

        /// <summary>
        /// 建立与设备的通信(如握手),基类无需建立
        /// </summary>
        protected virtual bool SetupComm()
        {
            return true;
        }

        protected virtual bool Handshake()
        {
            return true;
        }

        public virtual void Dispose()
        {
            if (IsDisposed)
                return;
            IsDisposed = true;
            IsBeginScan = false;
            _scanWait.Set();
            if (_comm != null)
                _comm.ConnectStateChanged -= Comm_ConnectStateChanged;
        }

        public override string ToString()
        {
            return $"{DeviceID}({GetType().Name})";
        }
    }

    /// <summary>
    /// 真实设备(通过协议访问硬件)
    /// </summary>
    public abstract class RealDevcie : BaseDevice
    {
    }

    /// <summary>
    /// 虚拟设备:寄存器值保存在监听集合中,由驱动或写入更新
    /// </summary>
    public abstract class VirtualDevice : BaseDevice
    {
        protected VirtualDevice() { }

        protected VirtualDevice(IComm comm, int address)
        {
            Comm = comm;
            DeviceAddress = address;
        }

        /// <summary>
        /// 未声明存储区的虚拟设备(OPC 等), 其寄存器归入 RegArea.ValueArea
        /// </summary>
        public override RegArea GetRegArea(string regName)
        {
            if (RegAreas.Count == 0)
                return RegArea.ValueArea;
            return base.GetRegArea(regName);
        }
    }
}
