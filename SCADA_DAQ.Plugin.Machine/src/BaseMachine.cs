using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using log4net;
using SCADA;
using SCADA.Comm;
using SCADA.CommConfig;
using SCADA.CommonLib;
using SCADA.CommonLib.Helper;
using SCADA.Drive;
using SCADA.Expression;
using SCADA.OpcDa;
using SCADA.OpcUa;
using SCADA_DAQ.Plugin.Machine.AlarmConfig;
using SCADA_DAQ.Plugin.Machine.Config;
using SCADA_DAQ.Plugin.Machine.Device;

namespace SCADA_DAQ.Plugin.Machine
{
    /// <summary>
    /// 设备基类:按设备配置创建通信链路和驱动,应用注释组和保存的常量,报告运行状态
    /// </summary>
    public abstract class BaseMachine : IDisposable
    {
        private DeviceRunState _runState = DeviceRunState.None;
        private string _runStateId;
        private DateTime _runStateTime = DateTime.Now;

        protected BaseMachine()
        {
            Log = SCADA.CommonLib.LoggerHelper.Logger.CreateLogger(GetType());
        }

        /// <summary>
        /// 所属设备服务
        /// </summary>
        public MachineServer Parent { get; set; }

        /// <summary>
        /// 设备配置
        /// </summary>
        public BaseDeviceConfig DeviceConfig { get; set; }

        public string DeviceID => DeviceConfig?.DeviceID;

        /// <summary>
        /// 设备驱动
        /// </summary>
        public SCADA.BaseDevice BaseDevice { get; protected set; }

        public ILog Log { get; set; }

        /// <summary>
        /// 监听的寄存器
        /// </summary>
        public Dictionary<string, RegInfo> ListenReg => BaseDevice?.ListenReg ?? new Dictionary<string, RegInfo>();

        /// <summary>
        /// 内存寄存器(注释组中的虚拟寄存器、常驻内存变量和常量),键为变量名
        /// </summary>
        public Dictionary<string, RegInfo> MemonryReg => BaseDevice?.MemonryReg ?? new Dictionary<string, RegInfo>();

        public ConnectStates ConnectState => BaseDevice?.ConnectState ?? ConnectStates.UnKnown;

        public bool IsDisposed { get; private set; }

        private EventHandler<DeviceRunStateChangedEventArgs> _runStateChanged;
        private bool _runStateUnreported;

        /// <summary>
        /// 运行状态改变. The machine starts listening in its constructor, before the server
        /// subscribes; the first subscriber is told the state that is open at that moment.
        /// </summary>
        public event EventHandler<DeviceRunStateChangedEventArgs> DeviceRunStateChanged
        {
            add
            {
                DeviceRunStateChangedEventArgs args = null;
                lock (this)
                {
                    _runStateChanged += value;
                    if (_runStateUnreported && _runStateId != null)
                    {
                        _runStateUnreported = false;
                        args = new DeviceRunStateChangedEventArgs() { DeviceId = DeviceID, NewStateId = _runStateId, DeviceRunState = _runState, TriggeredTime = _runStateTime };
                    }
                }
                if (args != null)
                {
                    value(this, args);
                }
            }
            remove
            {
                lock (this)
                {
                    _runStateChanged -= value;
                }
            }
        }

        /// <summary>
        /// 按变量名或寄存器名获取寄存器:监听寄存器、内存寄存器、系统寄存器
        /// </summary>
        public RegInfo GetListenReg(string regName)
        {
            if (string.IsNullOrEmpty(regName) || BaseDevice == null)
            {
                return null;
            }
            if (BaseDevice.ListenReg.TryGetValue(regName, out RegInfo reg) || MemonryReg.TryGetValue(regName, out reg) || BaseDevice.SystemReg.TryGetValue(regName, out reg))
            {
                return reg;
            }
            return null;
        }

        /// <summary>
        /// 当前运行状态
        /// </summary>
        public DeviceRunState GetDeviceRunSate()
        {
            return _runState;
        }

        /// <summary>
        /// 由连接状态、扫描状态和报警推出运行状态
        /// </summary>
        protected virtual DeviceRunState ComputeRunState()
        {
            if (BaseDevice == null || BaseDevice.ConnectState != ConnectStates.Connected)
            {
                return DeviceRunState.Offline;
            }
            if (BaseDevice.IsAlarmed)
            {
                return DeviceRunState.Breakdown;
            }
            return BaseDevice.RunState == RunState.Running ? DeviceRunState.Auto : DeviceRunState.Stop;
        }

        /// <summary>
        /// 更新运行状态,状态变化时关闭旧状态并打开新状态
        /// </summary>
        protected void UpdateRunState()
        {
            if (IsDisposed)
            {
                return;
            }
            DeviceRunStateChangedEventArgs args;
            lock (this)
            {
                var newState = ComputeRunState();
                if (newState == _runState)
                {
                    return;
                }
                var now = DateTime.Now;
                args = new DeviceRunStateChangedEventArgs()
                {
                    DeviceId = DeviceID,
                    OldStateId = _runStateId,
                    OldRunState = _runStateId == null ? (DeviceRunState?)null : _runState,
                    OldStateTriggedTime = _runStateTime,
                    Duration = now - _runStateTime,
                    NewStateId = Guid.NewGuid().ToString(),
                    DeviceRunState = newState,
                    TriggeredTime = now,
                };
                _runState = newState;
                _runStateId = args.NewStateId;
                _runStateTime = now;
                _runStateUnreported = _runStateChanged == null;
            }
            _runStateChanged?.Invoke(this, args);
        }

        /// <summary>
        /// 根据设备UID创建通信链路和驱动
        /// </summary>
        protected virtual SCADA.BaseDevice CreateBaseDevice(string uid)
        {
            var server = Parent ?? MachineServer.GetInstance();
            Parent = server;
            DeviceConfig = server.Config.GetDeviceConfigByUid(uid);
            if (DeviceConfig == null)
            {
                Log.Error($"没有找到设备配置,UID:{uid}");
                return null;
            }
            Log = SCADA.CommonLib.LoggerHelper.Logger.CreateLogger(DeviceConfig.DeviceID ?? GetType().Name);
            var helper = DeviceHelper.GetInstance();
            if (string.IsNullOrEmpty(DeviceConfig.Protocol) || !helper.PlcDrives.TryGetValue(DeviceConfig.Protocol, out Type driverType))
            {
                Log.Error($"【{DeviceConfig.DeviceID}】没有找到驱动:{DeviceConfig.Protocol}");
                return null;
            }
            var comm = CreateComm();
            BaseDevice = (SCADA.BaseDevice)Activator.CreateInstance(driverType, comm, DeviceConfig.DeviceAddress);
            BaseDevice.DeviceID = DeviceConfig.DeviceID;
            BaseDevice.Simulated = DeviceConfig.Simulated;
            if (comm != null)
            {
                comm.Simulated = DeviceConfig.Simulated;
            }
            ApplyAnnotationGroup();
            BaseDevice.ConnectStateChanged += (s, e) => UpdateRunState();
            BaseDevice.AlarmTriggered += (s, e) => UpdateRunState();
            BaseDevice.AlarmReset += (s, e) => UpdateRunState();
            BaseDevice.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(SCADA.BaseDevice.RunState))
                {
                    UpdateRunState();
                }
            };
            UpdateRunState();
            return BaseDevice;
        }

        /// <summary>
        /// 按 CommWay 和 ComInfo 创建通信链路,ShareComm 时同样的参数共用一个链路
        /// </summary>
        protected virtual IComm CreateComm()
        {
            var cfg = DeviceConfig.ComInfo;
            string commWay = DeviceConfig.CommWay ?? cfg?.CommType;
            string shareKey = $"{commWay}:{cfg}";
            if (cfg?.ShareComm == true)
            {
                var shared = Parent.GetCommResource<BaseComm>(shareKey);
                if (shared != null)
                {
                    return shared;
                }
            }
            BaseComm comm = null;
            string ip = (cfg as TCPCommConfig)?.IPAddress ?? (cfg as CommConfig.TcpCommConfig)?.IPAddress;
            int port = (cfg as TCPCommConfig)?.Port ?? (cfg as CommConfig.TcpCommConfig)?.Port ?? 0;
            string localIp = (cfg as TCPCommConfig)?.LocalIPAddress ?? (cfg as CommConfig.TcpCommConfig)?.LocalIPAddress ?? "0.0.0.0";
            int localPort = (cfg as TCPCommConfig)?.LocalPort ?? (cfg as CommConfig.TcpCommConfig)?.LocalPort ?? 0;
            if (string.IsNullOrEmpty(commWay) || commWay == typeof(VirtualComm).FullName)
            {
                comm = new VirtualComm();
            }
            else if (commWay == typeof(TcpComm).FullName)
            {
                comm = new TcpComm(new NetConfig { RemoteIPAddress = ip, RemotePort = port, LocalIPAddress = localIp, LocalPort = localPort });
            }
            else if (commWay == typeof(UdpComm).FullName)
            {
                comm = new UdpComm(new NetConfig { RemoteIPAddress = ip, RemotePort = port, LocalIPAddress = localIp, LocalPort = localPort });
            }
            else if (commWay == typeof(SerialComm).FullName)
            {
                var serialPort = new SerialPort();
                if (cfg is CommConfig.SerialCommConfig sp)
                {
                    serialPort.PortName = sp.PortName; serialPort.BaudRate = sp.BaudRate; serialPort.DataBits = sp.DataBits; serialPort.StopBits = sp.StopBits; serialPort.Parity = sp.Parity;
                }
                else if (cfg is SCADA.CommConfig.SerialCommConfig sp2)
                {
                    serialPort.PortName = sp2.PortName; serialPort.BaudRate = sp2.BaudRate; serialPort.DataBits = sp2.DataBits; serialPort.StopBits = sp2.StopBits; serialPort.Parity = sp2.Parity;
                }
                comm = new SerialComm(serialPort);
            }
            else if (commWay == typeof(FolderComm).FullName && cfg is FolderCommConfig folder)
            {
                comm = new FolderComm(folder);
            }
            else if (commWay == typeof(Comm.RpcComm).FullName)
            {
                comm = new Comm.RpcComm(ip, port);
            }
            else if (commWay == typeof(Comm.MemoryComm).FullName)
            {
                comm = new Comm.MemoryComm(ip, port);
            }
            else if (commWay == typeof(OpcUaComm).FullName && cfg is OpcUaCommConfig ua)
            {
                comm = new OpcUaComm(new OpcUaConfig { UAUrl = ua.ServerAddress, LoginMode = (LoginMode)ua.UaLoginModel, UserName = ua.UserName, Password = ua.Password, CertKey = ua.CertKey, CertPath = ua.CertPath, Timeout = ua.Timeout });
            }
            else if (commWay == typeof(OpcDaComm).FullName && cfg is OpcDaCommConfig da)
            {
                comm = new OpcDaComm(new OpcDaConfig { ServerHost = da.ServerAddress, Name = da.Name, CLSID = Guid.TryParse(da.CLSID, out Guid clsid) ? clsid : Guid.Empty });
            }
            else if (DeviceHelper.GetInstance().CommWays.TryGetValue(commWay, out Type commType) && commType.GetConstructor(Type.EmptyTypes) != null)
            {
                comm = (BaseComm)Activator.CreateInstance(commType);
            }
            else
            {
                Log.Error($"【{DeviceConfig.DeviceID}】不支持的通信方式:{commWay}");
                return null;
            }
            if (cfg != null)
            {
                comm.RespondTimeOut = cfg.Timeout;
                comm.MinInterval = cfg.MinInterval;
            }
            if (cfg?.ShareComm == true)
            {
                Parent.AddCommResource(shareKey, comm);
            }
            return comm;
        }

        /// <summary>
        /// 应用注释组:注释交给驱动,虚拟寄存器、常驻内存变量和常量建为内存寄存器
        /// </summary>
        protected virtual void ApplyAnnotationGroup()
        {
            var group = Parent.Config.AnnotationGroups?.FirstOrDefault(t => t.ID == DeviceConfig.AnnotationGroup);
            var annotations = group?.RegAnnotations ?? new List<RegAnnotationEx>();
            foreach (var item in annotations.Where(t => !string.IsNullOrEmpty(t.DataDictionaryName)))
            {
                item.DataDictionary = Parent.GetDictionary(item.DataDictionaryName);
            }
            // 虚拟寄存器和常量没有设备地址(RegName 为空),与常驻内存变量一样按变量名建为内存寄存器
            Func<RegAnnotationEx, bool> isMemonry = t => t.RegKind == RegKind.Memnory || t.RegKind == RegKind.Memory16 || t.RegKind == RegKind.Holding_Register_residentMemory || t.RegKind == RegKind.Input_Resistor_residentMemory || t.RegKind == RegKind.Const;
            BaseDevice.SetRegAnnotation(annotations.Where(t => !isMemonry(t)));
            foreach (var item in annotations.Where(isMemonry))
            {
                MemonryReg[item.Variable] = new RegInfo { Protocol = BaseDevice, RegName = item.Variable, RegKind = item.RegKind == RegKind.Const ? RegKind.Const : RegKind.Memnory, Comment = item };
            }
        }

        /// <summary>
        /// 开始监听后调用:恢复常量寄存器和内存默认值,把常量的变化交给服务保存,计算表达式转换,按触发模式监视事件和报警
        /// </summary>
        protected void RestoreRegValues()
        {
            var saved = Parent.GetMachineConstRegs(DeviceConfig.DeviceID);
            var regs = ListenReg.Values.Concat(MemonryReg.Values).Distinct().ToList();
            foreach (var reg in regs.Where(t => t.RegKind == RegKind.Const))
            {
                if (saved.TryGetValue(DeviceConfig.DeviceID + "." + reg.Comment.Variable, out string value))
                {
                    reg.WriteReg(value);
                }
                reg.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == nameof(RegInfo.Reading))
                    {
                        Parent.AddConstRegValue(reg, reg.ReadingWithoutUnit);
                    }
                };
            }
            if (DeviceConfig.MemonryDefaultValue != null)
            {
                foreach (var item in DeviceConfig.MemonryDefaultValue)
                {
                    GetListenReg(item.Key)?.WriteReg(item.Value);
                }
            }
            // 表达式转换:内存寄存器保存表达式的值,表达式中的寄存器读数变化时重新计算
            foreach (var reg in MemonryReg.Values.Where(t => !string.IsNullOrEmpty(t.Comment.Expression)))
            {
                var expression = RegExpression.CreateExpression(reg.Comment.Expression);
                foreach (var source in expression.RegVariables.Values.Select(t => BaseDevice[t.Name]).Where(t => t != null).Distinct())
                {
                    source.PropertyChanged += (s, e) =>
                    {
                        if (e.PropertyName == nameof(RegInfo.Reading) && !IsDisposed)
                        {
                            expression.ExcuteExpression(BaseDevice, reg);
                        }
                    };
                }
                expression.ExcuteExpression(BaseDevice, reg);
            }
            var group = Parent.Config.AnnotationGroups?.FirstOrDefault(t => t.ID == DeviceConfig.AnnotationGroup);
            foreach (var item in group?.RegAnnotations.Where(t => t.TriggerModel > TriggerModel.None && t.TriggerModel != TriggerModel.TimeOutEvent) ?? Enumerable.Empty<RegAnnotationEx>())
            {
                var reg = GetListenReg(item.RegName ?? item.Variable);
                if (reg != null && item.TriggerModel < TriggerModel.TimeOutEvent)
                {
                    WatchEvent(reg, item);
                }
                else if (reg != null)
                {
                    WatchAlarm(reg, item);
                }
            }
        }

        /// <summary>
        /// 寄存器的值是否满足触发模式的条件(事件与报警共用),不按值判断的模式返回null
        /// </summary>
        private static bool? IsTriggered(RegInfo reg, TriggerModel triggerModel, TriggerParameter para)
        {
            var value = reg.ScaleValue;
            switch (triggerModel)
            {
                case TriggerModel.ChangedEvent:
                case TriggerModel.ChangedAlarm:
                    return reg.Reading != null && (reg.Comment.ViewType == RegViewType.String ? reg.StringValue != para.ResetValue : value != (double.TryParse(para.ResetValue, out double reset) ? reset : 0));
                case TriggerModel.RaiseEvent:
                    return value > reg.OldScaleValue;
                case TriggerModel.FallingEvent:
                    return value < reg.OldScaleValue;
                case TriggerModel.HighEvent:
                case TriggerModel.HighAlarm:
                    return value > (double)para.HighLimit;
                case TriggerModel.LowEvent:
                case TriggerModel.LowAlarm:
                    return value < (double)para.LowLimit;
                case TriggerModel.RangeEvent:
                case TriggerModel.RangeAlarm:
                    return value > (double)para.LowLimit && value < (double)para.HighLimit;
                case TriggerModel.ValueEvent:
                case TriggerModel.ValueAlarm:
                    string reading = string.IsNullOrEmpty(reg.Comment.Unit) ? reg.Reading : reg.Reading?.Replace(reg.Comment.Unit, " ").Trim();
                    return reading != null && reading == para.ConstantValue?.Trim();
                default:
                    return null;
            }
        }

        /// <summary>
        /// 事件(触发模式 101~107):寄存器的新读数满足条件时,延时 ExcuteDelay 毫秒后执行表达式或委托,按复位模式把寄存器写回复位值
        /// </summary>
        private void WatchEvent(RegInfo reg, RegAnnotationEx annotation)
        {
            var para = annotation.TriggerParameter ?? new TriggerParameter();
            var expression = para.EventExcuteType == EventExcuteType.Expression ? RegExpression.CreateExpression(para.Expression) : null;
            var resetValue = string.IsNullOrEmpty(para.ResetValue) ? "0" : para.ResetValue;
            reg.RegReadValueChanged += (s, e) =>
            {
                if (IsDisposed || IsTriggered(reg, annotation.TriggerModel, para) != true)
                {
                    return;
                }
                var args = new CustomerEventTriggerEventArgs() { Reg = reg, NewValue = e.NewValue, OldValue = e.OldValue, RegName = reg.RegName, Variable = annotation.Variable, TriggerModel = (int)annotation.TriggerModel };
                System.Threading.Tasks.Task.Run(() =>
                {
                    if (para.ResetModel == ResetModel.Trigging)
                    {
                        reg.WriteReg(resetValue);
                    }
                    System.Threading.Thread.Sleep(para.ExcuteDelay);
                    if (para.ResetModel == ResetModel.AfterDelay)
                    {
                        reg.WriteReg(resetValue);
                    }
                    bool isOK = true;
                    try
                    {
                        if (para.EventExcuteType == EventExcuteType.Expression)
                        {
                            expression.ExcuteExpression(BaseDevice, para.WriteBack);
                        }
                        else if (para.EventExcuteType == EventExcuteType.Handle)
                        {
                            reg.OnCustomEventTrigger(args);
                            var method = GetType().GetMethod(para.EventHandle, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                            isOK = !(method.Invoke(this, new object[] { args }) is false);
                        }
                    }
                    catch (Exception ex)
                    {
                        isOK = false;
                        Log.Error($"【{DeviceID}】{annotation.Variable} 事件执行失败", ex);
                    }
                    if (para.ResetModel == ResetModel.AfterExcute || para.ResetModel == (isOK ? ResetModel.AfterExcuteOK : ResetModel.AfterExcuteNG))
                    {
                        reg.WriteReg(resetValue);
                    }
                });
            };
        }

        /// <summary>
        /// 报警(触发模式 201~208):寄存器的值满足条件时触发报警,不再满足时恢复
        /// </summary>
        private void WatchAlarm(RegInfo reg, RegAnnotationEx annotation)
        {
            Alarm<RegInfo> alarm = null;
            void Check()
            {
                var para = annotation.TriggerParameter ?? new TriggerParameter();
                var triggered = IsTriggered(reg, annotation.TriggerModel, para);
                if (triggered == null)
                {
                    return;
                }
                lock (annotation)
                {
                    if (triggered == true && alarm == null)
                    {
                        alarm = new Alarm<RegInfo>() { Tag = reg, AlarmCode = annotation.Variable, AlarmType = string.IsNullOrEmpty(para.TriggerType) ? annotation.TriggerModel.Display() : para.TriggerType, Desc = $"{annotation.Annotation} {para}".Trim() };
                        BaseDevice.OnAlarmTriggered(alarm);
                    }
                    else if (triggered == false && alarm != null)
                    {
                        BaseDevice.OnAlarmReset(alarm);
                        alarm = null;
                    }
                }
            }
            reg.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(RegInfo.Reading) && !IsDisposed)
                {
                    Check();
                }
            };
            Check();
        }

        /// <summary>
        /// 热加载:更新配置,通信参数或驱动没有变化时只更新轮询周期和监听范围
        /// </summary>
        public virtual void HotReload(BaseDeviceConfig deviceConfig)
        {
            var old = DeviceConfig;
            DeviceConfig = deviceConfig;
            deviceConfig.Index = old?.Index ?? deviceConfig.Index;
            if (BaseDevice == null)
            {
                return;
            }
            BaseDevice.UpdatePollRate(deviceConfig.PollRate);
            if (deviceConfig is Config.DeviceConfig dc)
            {
                BaseDevice.HeartHeatRegName = dc.HeartHeatReg;
                BaseDevice.DeviceGroup = dc.GroupName;
                BaseDevice.BeginListen(dc.ListenReg ?? "", dc.PollRate);
            }
        }

        public virtual void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }
            IsDisposed = true;
            try
            {
                BaseDevice?.StopListen();
                BaseDevice?.Dispose();
                // the link is the machine's own unless it is shared: closed with it, so it does not reconnect on its own
                if (DeviceConfig?.ComInfo?.ShareComm != true)
                {
                    (BaseDevice?.Comm as IDisposable)?.Dispose();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }
    }
}
